/*
 * Stimulus kinds: dog, monkey, the two mixed, or a letter.
 */
namespace Stimuli
{
    public enum StimulusType
    {
        Dog,
        Monkey,
        Mixed,
        Letter
    }
}
