/*
 * Makes a calibration noise band as a sound. ConstructSound wraps the band in a BandSound that
 * reads the band's bounds, target RMS and channel each time a stream is built, so later property
 * changes affect later streams.
 */
using System;
using BGC.Audio;
using Stimuli.Transforms;

namespace Stimuli.CustomCalibration
{
    /// <summary>
    /// A band of noise for calibrating the Pod's output: random-phase components spread over the
    /// band, at the target RMS on the presentation channel.
    /// </summary>
    public class PodCalibrationBand
    {
        private const int COMPONENTS = 16;

        public double LowerFrequency { get; set; }
        public double UpperFrequency { get; set; }
        public double TargetRMS { get; set; }
        public AudioChannel PresentationChannel { get; set; }
        public bool ApplyToTargetInterval { get; set; }
        public TransformCollection TransformCollection { get; set; }

        public SoundBase ConstructSound() => new BandSound(this);

        private class BandSound : SoundBase
        {
            private readonly PodCalibrationBand band;
            /// <summary>
            /// Each BandSound has its own generator, so every stream built gets new frequencies and
            /// phases.
            /// </summary>
            private readonly Random random = new Random();

            public BandSound(PodCalibrationBand band) => this.band = band;

            public override BGCStream BuildStream(bool targetInterval, int interval)
            {
                var signal = new double[STREAM_SAMPLES];
                for (int component = 0; component < COMPONENTS; component++)
                {
                    // Log-uniform between the bounds: lower × (upper/lower)^u with u in [0, 1).
                    // For example, 250 Hz and 4000 Hz with u = 0.5 give 250 × 4 = 1000 Hz.
                    double frequency = band.LowerFrequency * Math.Pow(band.UpperFrequency / band.LowerFrequency, random.NextDouble());
                    double phase = 2 * Math.PI * random.NextDouble();
                    for (int i = 0; i < signal.Length; i++)
                    {
                        // At 48000 samples per second, the 2048 samples span about 42.7 ms.
                        signal[i] += Math.Sin(2 * Math.PI * frequency * i / SAMPLING_RATE + phase);
                    }
                }
                // OnChannel scales the summed components to the target RMS and puts them on one
                // stereo channel.
                return OnChannel(signal, band.TargetRMS, band.PresentationChannel);
            }
        }
    }
}
