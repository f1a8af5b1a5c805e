/*
 * Provides the color and size choices for the Landolt C stimulus. Color is reported as -1 for dark
 * or 1 for light, either fixed or drawn at random at task or block start. Size, in degrees, is
 * fixed, roving or controlled. Each size class only adapts a base property type's value to
 * IStimulusSize.
 */
using BGC.Parameters;
using BGC.Parameters.Algorithms;
using UnityEngine;

namespace Stimuli.PL.LandoltC
{
    #region Color

    [PropertyChoiceTitle("Fixed", "", ChoiceRenderingModifier.None)]
    [BoolDisplay("IsLight", "Light", true)]
    public class FixedStimulusColor : StimulusPropertyGroup, IStimulusColor
    {
        [DisplayInputField("IsLight")]
        public bool IsLight {get;set;}

        /// <summary>
        /// Maps the checkbox to the shared color encoding: true gives 1, false gives -1.
        /// </summary>
        double IStimulusColor.GetColor()
        {
            if(!IsLight) return -1;

            return 1;
        }
    }

    /// <summary>
    /// Defaults to drawing a new color each block.
    /// </summary>
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.Block, "GenFreq23")]           
    public class RandomizedStimulusColor : RandomizingStimulusPropertyGroup, IStimulusColor
    {
        [DisplayInputField("GenerationFrequency")]
        public GenerationPhase GenerationFrequency { get; set; }

        /// <summary>
        /// Stays false, and so reads as -1, until a Task phase or a matching Block phase draws a
        /// value.
        /// </summary>
        bool isLight = false;

        public override void InitiatePhase(GenerationPhase phase)
        {
            switch(phase)
            {
                case GenerationPhase.Task:
                    // A task start always draws a color, whatever GenerationFrequency is. Light
                    // and dark have about even odds.
                    isLight = Randomizer.NextDouble() <= 0.5;
                    break;
                case GenerationPhase.Block:
                    // Block phases redraw only when GenerationFrequency is Block. With Task
                    // selected, the color drawn at task start holds for the whole task.
                    if(phase != GenerationFrequency)
                        break;
                    isLight = Randomizer.NextDouble() <= 0.5;
                    break;

                // Trial and sequential phases keep the current color. Any other phase value only
                // logs an error and leaves the color unchanged.
                case GenerationPhase.Trial:
                case GenerationPhase.Sequential:
                    break;

                default:
                    Debug.LogError($"Unexpected GenerationPhase value: {phase}");
                    break;
            }
        }

        double IStimulusColor.GetColor()
        {
            if(!isLight) return -1;
            else return 1;
        }
    }

    #endregion
    
    #region Size
    
    [DoubleFieldDisplay("Value", "Size", 0.5d, 0d, 1000d, "degrees")]
    public class FixedStimulusSize : SimpleValueStore<double>, IStimulusSize
    {
        double IStimulusSize.GetStimulusSize()
        {
            return Value;
        }
        
    }

    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.Block, "GenFreq23")]
    [DoubleFieldDisplay("LowerBound", "Size Lower Bound", 0.25d, 0d, 1000d, "degrees")]
    [DoubleFieldDisplay("UpperBound", "Size Upper Bound", 0.75d, 0d, 1000d, "degrees")]
    [DoubleFieldDisplay("CentralValue", "Size Central Value", 0.5d, 0d, 1000d, "degrees")]
    [DoubleFieldDisplay("RovingRadius", "Size Roving Radius", 0.25d, 0d, 6d, "degrees")]
    [DoubleFieldDisplay("RovingRadialFactor", "Size Roving Radial Factor", 2d, 1d, 100000d, "")]
    public class RovingStimulusSize : RandomizingDoubleProperty, IStimulusSize
    {
        double IStimulusSize.GetStimulusSize()
        {
            // Returns the value the roving base property holds, drawn from its bounds, central
            // value and radius settings.
            return DoubleValue;
        }
        
    }

    [DoubleFieldDisplay("BaseValue", "Base Size", .5d, 0d, 1000d, "degrees")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence Size", 0d, 0d, 1000d, "degrees")]
    [DoubleFieldDisplay("Min", "Minimum Size", 0d, 0d, 1000d, "degrees")]
    [DoubleFieldDisplay("Max", "Maximum Size", 2d, 0d, 1000d, "degrees")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2d, 1d, 100000d, "")]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10d, 1d, 10000d, "")]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 0.025d, 0d, 1000d, "degrees")]
    public class ControlledStimulusSize : ControlledSimpleDoubleProperty, IStimulusSize
    {
        double IStimulusSize.GetStimulusSize()
        {
            // Returns the controlled property's current value. The attributes bound it between 0
            // and 2 degrees by default.
            return GetValue();
        }        
    }

    #endregion
}
