/*
 * Builds a pure calibration tone: ConstructSound wraps this object in a ToneSound, whose
 * BuildStream reads Frequency, TargetRMS and PresentationChannel each time it runs, so changes
 * made after construction still apply.
 */
using System;
using BGC.Audio;
using Stimuli.Transforms;

namespace Stimuli.CustomCalibration
{
    /// <summary>
    /// A pure tone for calibrating the Pod's output: a sine of the frequency at the target RMS on
    /// the presentation channel.
    /// </summary>
    public class PodCalibrationTone
    {
        public double Frequency { get; set; }
        public double TargetRMS { get; set; }
        public AudioChannel PresentationChannel { get; set; }
        public bool ApplyToTargetInterval { get; set; }
        public TransformCollection TransformCollection { get; set; }

        public SoundBase ConstructSound() => new ToneSound(this);

        private class ToneSound : SoundBase
        {
            private readonly PodCalibrationTone tone;

            public ToneSound(PodCalibrationTone tone) => this.tone = tone;

            public override BGCStream BuildStream(bool targetInterval, int interval)
            {
                var signal = new double[STREAM_SAMPLES];
                for (int i = 0; i < signal.Length; i++)
                {
                    // Sample i falls at i/48000 s, so a 1000 Hz tone takes 48 samples per cycle.
                    signal[i] = Math.Sin(2 * Math.PI * tone.Frequency * i / SAMPLING_RATE);
                }
                // The 2048 samples seldom hold whole cycles, so the scale comes from this buffer's
                // measured RMS, not an ideal sine's.
                return OnChannel(signal, tone.TargetRMS, tone.PresentationChannel);
            }
        }
    }
}
