/*
 * Holds a cancellation stage's chosen glyph set, along with the list of choices offered for the
 * StimSet dropdown.
 */
using System.Collections.Generic;
using BGC.Parameters;

namespace Stimuli
{
    /// <summary>
    /// The settings of a cancellation (D2) stage: which glyphs it uses.
    /// </summary>
    [PropertyChoiceTitle("Cancellation Task", "CancellationTask")]
    [EnumDropdownDisplay("StimSet", "Stimulus Set", 0, "StimSetChoices")]
    public class CancellationTaskStageInfo : CommonPropertyGroup
    {
        [DisplayInputField("StimSet")]
        public StimSet StimSet { get; set; }

        /// <summary>
        /// Each pair maps an enum value to its label. Only MonkeysOnly gets a spaced label, while
        /// Animals and Letters show their enum names, so renaming either changes the displayed
        /// text.
        /// </summary>
        public static List<ValueNamePair> StimSetChoices()
            => new List<ValueNamePair>()
            {
                new ValueNamePair((int)StimSet.Animals, StimSet.Animals.ToString()),
                new ValueNamePair((int)StimSet.MonkeysOnly, "Monkeys Only"),
                new ValueNamePair((int)StimSet.Letters, StimSet.Letters.ToString())
            };
    }
}
