// Device stand-in for the networked sound level meter. It lives on this machine, so it connects
// only to a loopback address; its readings come at once. It hears the Pod's output on the channel
// the Pod's filter selects: a noise floor when nothing plays, otherwise the level of the played
// samples' RMS through a fixed headphone response, a constant sensitivity with a gentle tilt of
// 1.5 dB an octave about 1 kHz, added in power to the floor.
using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using BGC.Audio;
using Stimuli.Pod;

namespace Integrations.SLM
{
    public class SoundLevelMeter
    {
        /// <summary>
        /// dB SPL at an RMS of 1, at 1 kHz.
        /// </summary>
        private const double SENSITIVITY = 96.0;
        private const double TILT_PER_OCTAVE = 1.5;

        private readonly string address;
        private bool connected;

        public SoundLevelMeter(string address, string userName, string password, bool logging) => this.address = address;

        public Task<bool> Connect(string inputChannel, CancellationToken token)
        {
            connected = IPAddress.TryParse(address, out IPAddress ip) && IPAddress.IsLoopback(ip) && !token.IsCancellationRequested;
            return Task.FromResult(connected);
        }

        public Task<double> GetToneLevelSPL(double frequency, double duration, CancellationToken token) => Read(frequency, 20.0, token);

        public Task<double> GetNarrowBandLevelSPL(double lowerFrequency, double upperFrequency, double duration, CancellationToken token) =>
            Read(Math.Sqrt(lowerFrequency * upperFrequency), 25.0, token);

        public Task<double> GetBroadBandLevelSPL(double duration, CancellationToken token) => Read(1000.0, 35.0, token);

        private Task<double> Read(double frequency, double floorSPL, CancellationToken token)
        {
            if (!connected || token.IsCancellationRequested)
            {
                return Task.FromResult(double.NaN);
            }
            double power = Math.Pow(10, floorSPL / 10);
            BGCStream output = PodManager.Output;
            if (output != null)
            {
                int channel = (int)PodManager.FilterChannel;
                float[] heard = output.Samples.Where((_, i) => i % output.Channels == channel).ToArray();
                double rms = Math.Sqrt(heard.Average(s => (double)s * s));
                double level = 20 * Math.Log10(rms) + SENSITIVITY + TILT_PER_OCTAVE * Math.Log2(frequency / 1000.0);
                power += Math.Pow(10, level / 10);
            }
            return Task.FromResult(10 * Math.Log10(power));
        }
    }
}
