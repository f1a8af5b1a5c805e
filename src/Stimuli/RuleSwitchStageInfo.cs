/*
 * Holds a rule switch stage's settings as parameters. Each DisplayInputField name ties a property
 * to a dropdown or number field declared on the class, and the two static methods supply the
 * dropdown entries.
 */
using System.Collections.Generic;
using BGC.Parameters;

namespace Stimuli
{
    /// <summary>
    /// The settings of a rule switch stage: the stimuli, the time the rule shows before each
    /// stimulus, and which single-rule block the assessment starts with.
    /// </summary>
    [PropertyChoiceTitle("Rule Switch", "RuleSwitch")]
    [EnumDropdownDisplay("StimType", "Stimulus Type", 0, "StimTypeChoices")]
    [DoubleFieldDisplay("PreTaskTime", "Pre-Task Time", 0.5d, 0d, 10d, "s")]
    [EnumDropdownDisplay("FirstAssessment", "First Assessment", 1, "FirstAssessmentChoices")]
    public class RuleSwitchStageInfo : CommonPropertyGroup
    {
        [DisplayInputField("StimType")]
        public RuleSwitchEngine.StimType StimType { get; set; }

        /// <summary>
        /// Starts at 0.5 s and can be set from 0 s to 10 s.
        /// </summary>
        [DisplayInputField("PreTaskTime")]
        public double PreTaskTime { get; set; }

        [DisplayInputField("FirstAssessment")]
        public RuleSwitchEngine.FirstAssessment FirstAssessment { get; set; }

        /// <summary>
        /// Named by the string "StimTypeChoices" in the class attribute, so renaming the method
        /// means changing that string as well. Only CatsAndDogs gets a spaced label; Shapes shows
        /// its enum name.
        /// </summary>
        public static List<ValueNamePair> StimTypeChoices()
            => new List<ValueNamePair>()
            {
                new ValueNamePair((int)RuleSwitchEngine.StimType.Shapes, RuleSwitchEngine.StimType.Shapes.ToString()),
                new ValueNamePair((int)RuleSwitchEngine.StimType.CatsAndDogs, "Cats And Dogs")
            };

        /// <summary>
        /// Both labels are enum names, so renaming Shapes or Colors in
        /// RuleSwitchEngine.FirstAssessment changes the displayed text.
        /// </summary>
        public static List<ValueNamePair> FirstAssessmentChoices()
            => new List<ValueNamePair>()
            {
                new ValueNamePair((int)RuleSwitchEngine.FirstAssessment.Shapes, RuleSwitchEngine.FirstAssessment.Shapes.ToString()),
                new ValueNamePair((int)RuleSwitchEngine.FirstAssessment.Colors, RuleSwitchEngine.FirstAssessment.Colors.ToString())
            };
    }
}
