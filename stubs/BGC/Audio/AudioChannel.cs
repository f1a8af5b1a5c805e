// Toolkit replacement (BGC.Audio): the output channels of a stereo stream.
namespace BGC.Audio
{
    public enum AudioChannel
    {
        LEFT,
        RIGHT
    }
}
