using BGC.Parameters.Algorithms;

namespace Stimuli.PL
{
    /// <summary>
    /// The configuration of one perceptual-learning task: which task it is and its algorithm.
    /// </summary>
    public interface IPLTaskConfiguration
    {
        PLTaskType GetTaskType();
        IAlgorithm GetAlgorithm();
    }
}
