namespace Stimuli
{
    /// <summary>
    /// The glyphs of a cancellation task: dogs, monkeys and both mixed, monkeys alone, or letters.
    /// </summary>
    public enum StimSet
    {
        Animals,
        MonkeysOnly,
        Letters
    }
}
