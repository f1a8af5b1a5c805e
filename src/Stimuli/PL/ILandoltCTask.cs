/*
 * Declares what a Landolt C trial reads: its fixation, response and feedback choices, eight phase
 * durations (three of them blanks), the stimulus settings, the response position, and a
 * binary-outcome algorithm.
 */
using BGC.Parameters.Algorithms;

namespace Stimuli.PL
{
    /// <summary>
    /// Each trial's values for the Landolt C task; durations are in seconds, sizes in degrees.
    /// </summary>
    public interface ILandoltCTask
    {
        FixationType FixationType { get; }
        ResponseType ResponseType { get; }
        VisualFeedbackType VisualFeedbackType { get; }
        AuditoryFeedbackType AuditoryFeedbackType { get; }
        bool AlwaysShowResponseButtons { get; }

        double FixationDuration { get; }
        double PostFixationBlankDuration { get; }
        double PresentationDuration { get; }
        double PostPresentationBlankDuration { get; }
        double ResponseWindowDuration { get; }
        double PostResponseBlankDuration { get; }
        double FeedbackDuration { get; }
        double InterTrialInterval { get; }

        double StimulusSize { get; }
        double StimulusContrast { get; }
        double StimulusColor { get; }
        double OrientationDelta { get; }

        /// <summary>
        /// GetResponse is a property despite its name, so it is read without parentheses, unlike
        /// IQuadResponseScheme.GetResponse().
        /// </summary>
        int GetResponse { get; }

        IBinaryOutcomeAlgorithm GetAlgorithm();
    }
}
