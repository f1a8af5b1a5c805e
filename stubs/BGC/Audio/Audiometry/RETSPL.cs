// Toolkit replacement (BGC.Audio.Audiometry): reference equivalent threshold sound pressure levels
// of a headphone, the dB SPL that 0 dB HL stands for at each frequency.
using System;

namespace BGC.Audio.Audiometry
{
    public class RETSPL
    {
        private readonly double[] frequencies;
        private readonly double[] levels;

        public RETSPL(double[] frequencies, double[] levels)
        {
            this.frequencies = frequencies;
            this.levels = levels;
        }

        /// <summary>
        /// Interpolated on a log frequency scale between the table's frequencies, held at its ends.
        /// </summary>
        public double GetRETSPL(double frequency)
        {
            int upper = Array.FindIndex(frequencies, f => f >= frequency);
            if (upper <= 0)
            {
                return upper == 0 ? levels[0] : levels[levels.Length - 1];
            }
            double t = Math.Log(frequency / frequencies[upper - 1]) / Math.Log(frequencies[upper] / frequencies[upper - 1]);
            return levels[upper - 1] + t * (levels[upper] - levels[upper - 1]);
        }
    }

    public static class RETSPLManager
    {
        /// <summary>
        /// The DD450 circumaural audiometric headphones' reference levels (dB SPL re 20 µPa), from
        /// 125 Hz to 16 kHz: approximate figures, to be checked against the transducer's published
        /// table.
        /// </summary>
        private static readonly RETSPL dd450 = new RETSPL(
            new[] { 125.0, 250.0, 500.0, 750.0, 1000.0, 1500.0, 2000.0, 3000.0, 4000.0, 6000.0, 8000.0, 9000.0, 10000.0, 11200.0, 12500.0, 14000.0, 16000.0 },
            new[] { 30.5, 17.0, 9.5, 6.5, 5.0, 4.5, 3.0, 2.5, 9.5, 15.5, 13.0, 16.0, 20.5, 23.0, 27.5, 38.0, 51.5 });

        public static RETSPL GetRETSPL(string transducer) =>
            transducer == "DD450" ? dd450 : throw new ArgumentException($"No reference levels for {transducer}");
    }
}
