// Toolkit replacement (BGC.Audio): a stream of interleaved samples, as a sound builds it.
namespace BGC.Audio
{
    public sealed class BGCStream
    {
        public BGCStream(float[] samples, int channels)
        {
            Samples = samples;
            Channels = channels;
        }

        public float[] Samples { get; }

        public int Channels { get; }
    }
}
