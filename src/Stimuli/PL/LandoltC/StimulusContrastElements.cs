/*
 * Supplies stimulus contrast on a 0 to 1 scale through IStimulusContrast, in fixed, roving or
 * controlled form, each read through an explicit GetContrast.
 */
using BGC.Parameters;

namespace Stimuli.PL.LandoltC
{
    #region Contrast

    /// <summary>
    /// Full contrast, 1, is the starting value.
    /// </summary>
    [DoubleFieldDisplay("Value", "Contrast", 1d, 0d, 1d, "")]
    public class FixedStimulusContrast : SimpleValueStore<double>, IStimulusContrast
    {
        double IStimulusContrast.GetContrast() => Value;
    }

    /// <summary>
    /// Unlike the duration and orientation roving forms, this one starts at GenerationPhase.Block
    /// instead of Trial. Its values span 0.75 ± 0.25, giving the 0.5 to 1 bounds.
    /// </summary>
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.Block, "GenFreq23")]
    [DoubleFieldDisplay("LowerBound", "Contrast Lower Bound", 0.5d, 0d, 1d, "")]
    [DoubleFieldDisplay("UpperBound", "Contrast Upper Bound", 1d, 0d, 1d, "")]
    [DoubleFieldDisplay("CentralValue", "Contrast Central Value", 0.75d, 0d, 1d, "")]
    [DoubleFieldDisplay("RovingRadius", "Contrast Roving Radius", 0.25d, 0d, 1d, "")]
    [DoubleFieldDisplay("RovingRadialFactor", "Contrast Roving Radial Factor", 2d, 1d, 100000d, "")]
    public class RovingStimulusContrast : RandomizingDoubleProperty, IStimulusContrast
    {
        double IStimulusContrast.GetContrast() => DoubleValue;
    }

    /// <summary>
    /// Starts at the maximum of 1; at the 0.05 base step, reaching the minimum of 0 takes 20 steps.
    /// </summary>
    [DoubleFieldDisplay("BaseValue", "Base Contrast", 1d, 0d, 1d, "")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence Contrast", 0d, 0d, 1d, "")]
    [DoubleFieldDisplay("Min", "Minimum Contrast", 0d, 0d, 1d, "")]
    [DoubleFieldDisplay("Max", "Maximum Contrast", 1d, 0d, 1d, "")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2d, 1d, 100000d, "")]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10d, 1d, 10000d, "")]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 0.05d, 0d, 1d, "")]
    public class ControlledStimulusContrast : ControlledSimpleDoubleProperty, IStimulusContrast
    {
        double IStimulusContrast.GetContrast() => GetValue();
    }

    #endregion
}
