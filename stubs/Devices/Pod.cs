// Device stand-in for the Pod audio interface: two ports, the Pod answering on one of them; a
// filter that selects the output channel the sound level meter hears; and a clip player whose
// stream is the Pod's output. No sound is made.
using System.Threading.Tasks;
using BGC.Audio;
using UnityEngine;

namespace Stimuli.Pod
{
    public static class PodManager
    {
        private const string POD_PORT = "COM4";

        /// <summary>
        /// What the Pod is playing, or null.
        /// </summary>
        internal static BGCStream Output { get; set; }

        /// <summary>
        /// The output channel the Pod's filter passes to the meter.
        /// </summary>
        internal static AudioChannel FilterChannel { get; private set; }

        public static string[] GetPorts() => new[] { "COM3", POD_PORT };

        public static Task<bool> Initialize(string port, int baudRate) => Task.FromResult(port == POD_PORT);

        public static Task PrepareToneFilter(AudioChannel channel, double frequency) => SelectChannel(channel);

        public static Task PrepareNarrowbandFilter(AudioChannel channel, double frequency) => SelectChannel(channel);

        public static Task PrepareBroadbandFilter(AudioChannel channel) => SelectChannel(channel);

        private static Task SelectChannel(AudioChannel channel)
        {
            FilterChannel = channel;
            return Task.CompletedTask;
        }
    }

    public class PodAwareClipPlayer : MonoBehaviour
    {
        public Task PlayStreamAsync(BGCStream stream)
        {
            PodManager.Output = stream;
            return Task.CompletedTask;
        }

        public void Stop() => PodManager.Output = null;

        public void Clear() => PodManager.Output = null;
    }
}
