namespace Stimuli.Transforms
{
    /// <summary>
    /// A change applied to a stimulus's sound.
    /// </summary>
    public abstract class TransformBase { }
}
