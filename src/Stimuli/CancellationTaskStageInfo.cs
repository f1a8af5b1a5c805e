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
    }
}
