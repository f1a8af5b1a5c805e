// Toolkit replacement (BGC.Parameters): the value groups that the game's groups build on: a stored
// value, a roving value drawn when a generation phase starts, and controlled values.
using System;

namespace BGC.Parameters
{
    public abstract class SimpleValueStore<T> : StimulusPropertyGroup
    {
        [DisplayInputField("Value")]
        public T Value { get; set; }
    }

    /// <summary>
    /// Draws a value within RovingRadius of CentralValue, kept within LowerBound and UpperBound, at
    /// the start of the task and of each phase that matches GenerationFrequency. Until the first
    /// draw it gives CentralValue.
    /// </summary>
    public abstract class RandomizingDoubleProperty : RandomizingStimulusPropertyGroup
    {
        private double? drawn;

        [DisplayInputField("GenerationFrequency")]
        public GenerationPhase GenerationFrequency { get; set; }
        [DisplayInputField("LowerBound")]
        public double LowerBound { get; set; }
        [DisplayInputField("UpperBound")]
        public double UpperBound { get; set; }
        [DisplayInputField("CentralValue")]
        public double CentralValue { get; set; }
        [DisplayInputField("RovingRadius")]
        public double RovingRadius { get; set; }
        [DisplayInputField("RovingRadialFactor")]
        public double RovingRadialFactor { get; set; }

        public double DoubleValue => drawn ?? CentralValue;

        public override void InitiatePhase(GenerationPhase phase)
        {
            if (phase == GenerationPhase.Task || phase == GenerationFrequency)
            {
                double value = CentralValue + RovingRadius * (2 * Randomizer.NextDouble() - 1);
                drawn = Math.Min(UpperBound, Math.Max(LowerBound, value));
            }
        }
    }

    /// <summary>
    /// A value that a controlling algorithm steps; it starts at BaseValue and stays within Min and
    /// Max.
    /// </summary>
    public abstract class ControlledSimpleDoubleProperty : StimulusPropertyGroup
    {
        [DisplayInputField("BaseValue")]
        public double BaseValue { get; set; }
        [DisplayInputField("ConvergenceValue")]
        public double ConvergenceValue { get; set; }
        [DisplayInputField("Min")]
        public double Min { get; set; }
        [DisplayInputField("Max")]
        public double Max { get; set; }
        [DisplayInputField("BaseMajorFactor")]
        public double BaseMajorFactor { get; set; }
        [DisplayInputField("StepsToMajorFactor")]
        public double StepsToMajorFactor { get; set; }
        [DisplayInputField("BaseStepSize")]
        public double BaseStepSize { get; set; }

        public double GetValue() => Math.Min(Max, Math.Max(Min, BaseValue));
    }

    public abstract class ControlledSimpleIntProperty : StimulusPropertyGroup
    {
        [DisplayInputField("BaseValue")]
        public int BaseValue { get; set; }
        [DisplayInputField("Min")]
        public int Min { get; set; }
        [DisplayInputField("Max")]
        public int Max { get; set; }
        [DisplayInputField("BaseStepSize")]
        public int BaseStepSize { get; set; }

        public int GetValue() => Math.Min(Max, Math.Max(Min, BaseValue));
    }
}
