/*
 * Two choices for the int response a Landolt C trial uses: one drawn at random, one from the
 * controlled int property, whose fields are limited to 0 through 3.
 */
using UnityEngine;
using BGC.Parameters;

namespace Stimuli.PL.LandoltC
{
    [PropertyChoiceTitle("Random", "", ChoiceRenderingModifier.None)]
    public class RandomQuadResponseScheme : RandomizingStimulusPropertyGroup, IQuadResponseScheme
    {
        /// <summary>
        /// Draws from Randomizer with bounds 0 and 4.
        /// </summary>
        public int GetResponse() => Randomizer.Next(0, 4);
    }

    [PropertyChoiceTitle("Controlled", "", ChoiceRenderingModifier.Controlled)]
    [IntFieldDisplay("BaseValue", "Base Value", 0, 0, 3, "")]
    [IntFieldDisplay("Min", "Minimum", 0, 0, 3, "")]
    [IntFieldDisplay("Max", "Maximum", 3, 0, 3, "")]
    [IntFieldDisplay("BaseStepSize", "Step Size", 1, 0, 3, "")]
    public class ControlledQuadResponseScheme : ControlledSimpleIntProperty, IQuadResponseScheme
    {
        public int GetResponse() => GetValue();
    }
}
