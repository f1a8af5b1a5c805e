using BGC.Parameters;

namespace Stimuli.PL
{
    /// <summary>
    /// The settings of a perceptual-learning assessment: the configuration of its task.
    /// </summary>
    [PropertyChoiceTitle("Perceptual Learning Assessment", "PLAssessment")]
    public class PLAssessmentInfo : CommonPropertyGroup
    {
        [AppendSelection(typeof(LandoltC.LandoltCTask))]
        public IPLTaskConfiguration TaskConfiguration { get; set; }
    }
}
