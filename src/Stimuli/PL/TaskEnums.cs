/*
 * The choices a Landolt C trial makes for its fixation mark, response input, and visual and
 * auditory feedback; ILandoltCTask exposes one of each.
 */
namespace Stimuli.PL
{
    public enum FixationType
    {
        None,
        Cross,
        Bullseye,
        Point,
        Target
    }

    public enum ResponseType
    {
        LandoltC,
        Line,
        Text
    }

    public enum VisualFeedbackType
    {
        None,
        Stimulus,
        Color,
        Emoticon
    }

    public enum AuditoryFeedbackType
    {
        None,
        Counting,
        TwoTone
    }
}
