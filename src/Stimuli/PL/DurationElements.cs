/*
 * Provides interchangeable sources, in seconds, for each timed phase of a trial: fixation, blank,
 * presentation, response window, feedback and intertrial interval. Each phase has a fixed form
 * returning its stored Value and a roving form returning the RandomizingDoubleProperty's
 * DoubleValue. Some phases also have a controlled form returning ControlledSimpleDoubleProperty's
 * GetValue(), or a disabled form returning 0.0. A caller holds only the phase interface and calls
 * GetDuration, so the form chosen stays hidden from it. The display attributes declare each form's
 * fields with a starting value, limits and a unit.
 */
using BGC.Parameters;

namespace Stimuli.PL
{
    #region Fixation

    /// <summary>
    /// Every GetDuration in this file is an explicit interface implementation, so it can be called
    /// only through the interface, never on a class reference such as FixedFixationDuration.
    /// </summary>
    [DoubleFieldDisplay("Value", "Fixation Duration", 0.5d, 0d, 1000d, "s")]
    public class FixedFixationDuration : SimpleValueStore<double>, IFixationDuration
    {
        double IFixationDuration.GetDuration() => Value;
    }

    /// <summary>
    /// Roving forms take their generation frequency from the GenFreq23 dropdown, starting at
    /// GenerationPhase.Trial. Their starting values agree with each other: a central value of 0.5 s
    /// with a radius of 0.25 s spans exactly the 0.25 s to 0.75 s bounds. The radial factor cannot
    /// be set below 1.
    /// </summary>
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.Trial, "GenFreq23")]
    [DoubleFieldDisplay("LowerBound", "Fixation Lower Bound", 0.25d, 0d, 1000d, "s")]
    [DoubleFieldDisplay("UpperBound", "Fixation Upper Bound", 0.75d, 0d, 1000d, "s")]
    [DoubleFieldDisplay("CentralValue", "Fixation Central Value", 0.5d, 0d, 1000d, "s")]
    [DoubleFieldDisplay("RovingRadius", "Fixation Roving Radius", 0.25d, 0d, 1000d, "s")]
    [DoubleFieldDisplay("RovingRadialFactor", "Fixation Roving Radial Factor", 2d, 1d, 100000d, "")]
    public class RovingFixationDuration : RandomizingDoubleProperty, IFixationDuration
    {
        double IFixationDuration.GetDuration() => DoubleValue;
    }

    /// <summary>
    /// The controlled fixation starts at 0.5 s and may range from 0 s to 2 s. At the base step of
    /// 0.05 s, the base is ten steps above the minimum.
    /// </summary>
    [DoubleFieldDisplay("BaseValue", "Base Fixation", 0.5d, 0d, 1000d, "s")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence Fixation", 0d, 0d, 1000d, "s")]
    [DoubleFieldDisplay("Min", "Minimum Fixation", 0.0d, 0d, 1000d, "s")]
    [DoubleFieldDisplay("Max", "Maximum Fixation", 2.0d, 0d, 1000d, "s")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2d, 1d, 100000d, "")]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10d, 1d, 10000d, "")]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 0.05d, 0d, 1000d, "s")]
    public class ControlledFixationDuration : ControlledSimpleDoubleProperty, IFixationDuration
    {
        /// <summary>
        /// Reads the base class's GetValue() on every call with no caching here, so two reads may
        /// differ if the base value changed between them.
        /// </summary>
        double IFixationDuration.GetDuration() => GetValue();
    }

    #endregion

    #region Blank

    /// <summary>
    /// The fixed blank starts at 0.25 s, the same as the roving central value and the controlled
    /// base value.
    /// </summary>
    [DoubleFieldDisplay("Value", "Blank Duration", 0.25d, 0d, 1000d, "s")]
    public class FixedBlankDuration : SimpleValueStore<double>, IBlankDuration
    {
        double IBlankDuration.GetDuration() => Value;
    }

    /// <summary>
    /// Has no fields to set. Choosing it fills the IBlankDuration slot with a constant 0.0,
    /// whatever other settings say.
    /// </summary>
    public class DisabledBlankDuration : StimulusPropertyGroup, IBlankDuration
    {
        double IBlankDuration.GetDuration() => 0.0;
    }

    /// <summary>
    /// Roving blank: a 0.25 s centre with a 0.15 s radius gives the 0.1 s to 0.4 s bounds.
    /// </summary>
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.Trial, "GenFreq23")]
    [DoubleFieldDisplay("LowerBound", "Blank Lower Bound", 0.1d, 0d, 1000d, "s")]
    [DoubleFieldDisplay("UpperBound", "Blank Upper Bound", 0.4d, 0d, 1000d, "s")]
    [DoubleFieldDisplay("CentralValue", "Blank Central Value", 0.25d, 0d, 1000d, "s")]
    [DoubleFieldDisplay("RovingRadius", "Blank Roving Radius", 0.15d, 0d, 1000d, "s")]
    [DoubleFieldDisplay("RovingRadialFactor", "Blank Roving Radial Factor", 2d, 1d, 100000d, "")]
    public class RovingBlankDuration : RandomizingDoubleProperty, IBlankDuration
    {
        double IBlankDuration.GetDuration() => DoubleValue;
    }

    /// <summary>
    /// Controlled blank: base 0.25 s within 0 s to 1 s, with a base step of 0.025 s, again ten
    /// steps down to the minimum.
    /// </summary>
    [DoubleFieldDisplay("BaseValue", "Base Blank", 0.25d, 0d, 1000d, "s")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence Blank", 0d, 0d, 1000d, "s")]
    [DoubleFieldDisplay("Min", "Minimum Blank", 0.0d, 0d, 1000d, "s")]
    [DoubleFieldDisplay("Max", "Maximum Blank", 1.0d, 0d, 1000d, "s")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2d, 1d, 100000d, "")]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10d, 1d, 10000d, "")]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 0.025d, 0d, 1000d, "s")]
    public class ControlledBlankDuration : ControlledSimpleDoubleProperty, IBlankDuration
    {
        double IBlankDuration.GetDuration() => GetValue();
    }

    #endregion

    #region Presentation

    /// <summary>
    /// Presentation starts at 0.2 s in all three forms.
    /// </summary>
    [DoubleFieldDisplay("Value", "Presentation Duration", 0.2d, 0d, 1000d, "s")]
    public class FixedPresentationDuration : SimpleValueStore<double>, IPresentationDuration
    {
        double IPresentationDuration.GetDuration() => Value;
    }

    /// <summary>
    /// Roving presentation: 0.2 s ± 0.1 s gives the 0.1 s to 0.3 s bounds.
    /// </summary>
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.Trial, "GenFreq23")]
    [DoubleFieldDisplay("LowerBound", "Presentation Lower Bound", 0.1d, 0d, 1000d, "s")]
    [DoubleFieldDisplay("UpperBound", "Presentation Upper Bound", 0.3d, 0d, 1000d, "s")]
    [DoubleFieldDisplay("CentralValue", "Presentation Central Value", 0.2d, 0d, 1000d, "s")]
    [DoubleFieldDisplay("RovingRadius", "Presentation Roving Radius", 0.1d, 0d, 1000d, "s")]
    [DoubleFieldDisplay("RovingRadialFactor", "Presentation Roving Radial Factor", 2d, 1d, 100000d, "")]
    public class RovingPresentationDuration : RandomizingDoubleProperty, IPresentationDuration
    {
        double IPresentationDuration.GetDuration() => DoubleValue;
    }

    /// <summary>
    /// The minimum starts at 0.01 s rather than 0, and the 0.2 s base sits 19 base steps of 0.01 s
    /// above it.
    /// </summary>
    [DoubleFieldDisplay("BaseValue", "Base Presentation", 0.2d, 0d, 1000d, "s")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence Presentation", 0d, 0d, 1000d, "s")]
    [DoubleFieldDisplay("Min", "Minimum Presentation", 0.01d, 0d, 1000d, "s")]
    [DoubleFieldDisplay("Max", "Maximum Presentation", 1.0d, 0d, 1000d, "s")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2d, 1d, 100000d, "")]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10d, 1d, 10000d, "")]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 0.01d, 0d, 1000d, "s")]
    public class ControlledPresentationDuration : ControlledSimpleDoubleProperty, IPresentationDuration
    {
        double IPresentationDuration.GetDuration() => GetValue();
    }

    #endregion

    #region Response Window

    /// <summary>
    /// The response window starts at 3 s in each form.
    /// </summary>
    [DoubleFieldDisplay("Value", "Response Window Duration", 3.0d, 0d, 1000d, "s")]
    public class FixedResponseWindowDuration : SimpleValueStore<double>, IResponseWindowDuration
    {
        double IResponseWindowDuration.GetDuration() => Value;
    }

    /// <summary>
    /// Roving response window: 3 s ± 1 s gives the 2 s to 4 s bounds.
    /// </summary>
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.Trial, "GenFreq23")]
    [DoubleFieldDisplay("LowerBound", "Response Window Lower Bound", 2.0d, 0d, 1000d, "s")]
    [DoubleFieldDisplay("UpperBound", "Response Window Upper Bound", 4.0d, 0d, 1000d, "s")]
    [DoubleFieldDisplay("CentralValue", "Response Window Central Value", 3.0d, 0d, 1000d, "s")]
    [DoubleFieldDisplay("RovingRadius", "Response Window Roving Radius", 1.0d, 0d, 1000d, "s")]
    [DoubleFieldDisplay("RovingRadialFactor", "Response Window Roving Radial Factor", 2d, 1d, 100000d, "")]
    public class RovingResponseWindowDuration : RandomizingDoubleProperty, IResponseWindowDuration
    {
        double IResponseWindowDuration.GetDuration() => DoubleValue;
    }

    /// <summary>
    /// Controlled response window: base 3 s within 0.5 s to 10 s; at a 0.25 s step, that is ten
    /// steps down to the minimum.
    /// </summary>
    [DoubleFieldDisplay("BaseValue", "Base Response Window", 3.0d, 0d, 1000d, "s")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence Response Window", 0d, 0d, 1000d, "s")]
    [DoubleFieldDisplay("Min", "Minimum Response Window", 0.5d, 0d, 1000d, "s")]
    [DoubleFieldDisplay("Max", "Maximum Response Window", 10.0d, 0d, 1000d, "s")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2d, 1d, 100000d, "")]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10d, 1d, 10000d, "")]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 0.25d, 0d, 1000d, "s")]
    public class ControlledResponseWindowDuration : ControlledSimpleDoubleProperty, IResponseWindowDuration
    {
        double IResponseWindowDuration.GetDuration() => GetValue();
    }

    #endregion

    #region Feedback

    [DoubleFieldDisplay("Value", "Feedback Duration", 0.5d, 0d, 1000d, "s")]
    public class FixedFeedbackDuration : SimpleValueStore<double>, IFeedbackDuration
    {
        double IFeedbackDuration.GetDuration() => Value;
    }

    /// <summary>
    /// Like the disabled blank, this returns a constant 0.0 and has no fields.
    /// </summary>
    public class DisabledFeedbackDuration : StimulusPropertyGroup, IFeedbackDuration
    {
        double IFeedbackDuration.GetDuration() => 0.0;
    }

    /// <summary>
    /// Roving feedback: 0.5 s ± 0.25 s gives the 0.25 s to 0.75 s bounds.
    /// </summary>
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.Trial, "GenFreq23")]
    [DoubleFieldDisplay("LowerBound", "Feedback Lower Bound", 0.25d, 0d, 1000d, "s")]
    [DoubleFieldDisplay("UpperBound", "Feedback Upper Bound", 0.75d, 0d, 1000d, "s")]
    [DoubleFieldDisplay("CentralValue", "Feedback Central Value", 0.5d, 0d, 1000d, "s")]
    [DoubleFieldDisplay("RovingRadius", "Feedback Roving Radius", 0.25d, 0d, 1000d, "s")]
    [DoubleFieldDisplay("RovingRadialFactor", "Feedback Roving Radial Factor", 2d, 1d, 100000d, "")]
    public class RovingFeedbackDuration : RandomizingDoubleProperty, IFeedbackDuration
    {
        double IFeedbackDuration.GetDuration() => DoubleValue;
    }

    #endregion

    #region Intertrial

    /// <summary>
    /// The intertrial interval comes in a fixed form starting at 1 s and in a roving form.
    /// </summary>
    [DoubleFieldDisplay("Value", "Intertrial Duration", 1.0d, 0d, 1000d, "s")]
    public class FixedIntertrialInterval : SimpleValueStore<double>, IIntertrialInterval
    {
        double IIntertrialInterval.GetDuration() => Value;
    }

    /// <summary>
    /// Roving intertrial: 1 s ± 0.5 s gives the 0.5 s to 1.5 s bounds.
    /// </summary>
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.Trial, "GenFreq23")]
    [DoubleFieldDisplay("LowerBound", "Intertrial Lower Bound", 0.5d, 0d, 1000d, "s")]
    [DoubleFieldDisplay("UpperBound", "Intertrial Upper Bound", 1.5d, 0d, 1000d, "s")]
    [DoubleFieldDisplay("CentralValue", "Intertrial Central Value", 1.0d, 0d, 1000d, "s")]
    [DoubleFieldDisplay("RovingRadius", "Intertrial Roving Radius", 0.5d, 0d, 1000d, "s")]
    [DoubleFieldDisplay("RovingRadialFactor", "Intertrial Roving Radial Factor", 2d, 1d, 100000d, "")]
    public class RovingIntertrialInterval : RandomizingDoubleProperty, IIntertrialInterval
    {
        double IIntertrialInterval.GetDuration() => DoubleValue;
    }

    #endregion
}
