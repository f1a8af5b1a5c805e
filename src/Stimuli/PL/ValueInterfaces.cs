/*
 * Declares one single-method interface per trial value, so any implementing class can fill that
 * setting. The six duration interfaces all use GetDuration, and the classes in DurationElements
 * implement them explicitly, so a caller must hold the interface type.
 */
namespace Stimuli.PL
{
    public interface IFixationDuration
    {
        double GetDuration();
    }

    public interface IBlankDuration
    {
        double GetDuration();
    }

    public interface IPresentationDuration
    {
        double GetDuration();
    }

    public interface IResponseWindowDuration
    {
        double GetDuration();
    }

    public interface IFeedbackDuration
    {
        double GetDuration();
    }

    public interface IIntertrialInterval
    {
        double GetDuration();
    }

    public interface IStimulusSize
    {
        double GetStimulusSize();
    }

    public interface IStimulusContrast
    {
        double GetContrast();
    }

    /// <summary>
    /// The colour polarity: -1 dark, 1 light.
    /// </summary>
    public interface IStimulusColor
    {
        double GetColor();
    }

    public interface IOrientationDelta
    {
        double GetOrientationDelta();
    }

    /// <summary>
    /// The response position, 0 to 3.
    /// </summary>
    public interface IQuadResponseScheme
    {
        /// <summary>
        /// This is a method, unlike ILandoltCTask's GetResponse property.
        /// </summary>
        int GetResponse();
    }
}
