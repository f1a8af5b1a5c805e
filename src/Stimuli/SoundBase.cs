using BGC.Audio;

namespace Stimuli
{
    /// <summary>
    /// The sound a stimulus makes. Its stream is made when it is built, from the stimulus's values
    /// at that moment.
    /// </summary>
    public abstract class SoundBase
    {
        public const int SAMPLING_RATE = 48000;

        /// <summary>
        /// The length of a built stream, in samples per channel.
        /// </summary>
        public const int STREAM_SAMPLES = 2048;

        public abstract BGCStream BuildStream(bool targetInterval, int interval);

        /// <summary>
        /// A stereo stream with the signal scaled to the RMS on one channel, silence on the other.
        /// </summary>
        protected static BGCStream OnChannel(double[] signal, double rms, AudioChannel channel)
        {
            double sumOfSquares = 0;
            foreach (double sample in signal)
            {
                sumOfSquares += sample * sample;
            }
            double scale = rms / System.Math.Sqrt(sumOfSquares / signal.Length);
            var samples = new float[2 * signal.Length];
            for (int i = 0; i < signal.Length; i++)
            {
                samples[2 * i + (int)channel] = (float)(signal[i] * scale);
            }
            return new BGCStream(samples, 2);
        }
    }
}
