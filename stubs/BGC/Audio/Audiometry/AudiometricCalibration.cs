// Toolkit replacement (BGC.Audio.Audiometry): audiometric calibration. Levels in dB HL and dB SPL
// are converted through the headphone's RETSPL; a calibration run gathers the output RMS that gives
// each level, by set, channel and frequency, and once finalized it is the profile that RMS values
// are estimated from; it is kept in calibration.json in the data folder and read from there when
// first needed. A validation run gathers the levels measured at the estimated RMS. The stand-in
// keeps one profile, whatever source a call names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace BGC.Audio.Audiometry
{
    public static class AudiometricCalibration
    {
        /// <summary>
        /// Where a calibration's figures come from.
        /// </summary>
        public enum Source { SLM, POD_PLUS_SLM }

        public enum CalibrationSet { PURETONE, NARROWBAND, BROADBAND, MAX }

        /// <summary>
        /// The dB SPL that an RMS of 1 is taken to give where the profile has nothing.
        /// </summary>
        private const double NOMINAL_LEVEL_SPL = 100.0;

        private class Profile : Dictionary<(CalibrationSet, AudioChannel), SortedDictionary<double, SortedDictionary<double, double>>> { }

        /// <summary>
        /// One calibrated point of the profile, as the profile file holds it.
        /// </summary>
        private record Point(CalibrationSet Set, AudioChannel Channel, double Frequency, double LevelHL, double RMS);

        private static RETSPL retspl;
        private static string profilePath;
        private static Profile profile;
        private static Profile pendingCalibration;
        private static ValidationResults pendingValidation;

        public static void InitiateCalibration(RETSPL headphoneRETSPL)
        {
            retspl = headphoneRETSPL;
            pendingCalibration = new Profile();
        }

        public static void PushCalibrationValue(double levelHL, CalibrationSet set, double frequency, AudioChannel channel, double rms) =>
            Add(pendingCalibration, levelHL, set, frequency, channel, rms);

        private static void Add(Profile to, double levelHL, CalibrationSet set, double frequency, AudioChannel channel, double rms)
        {
            if (!to.TryGetValue((set, channel), out var byFrequency))
            {
                to[(set, channel)] = byFrequency = new SortedDictionary<double, SortedDictionary<double, double>>();
            }
            if (!byFrequency.TryGetValue(frequency, out var byLevel))
            {
                byFrequency[frequency] = byLevel = new SortedDictionary<double, double>();
            }
            byLevel[levelHL] = rms;
        }

        /// <summary>
        /// Makes the calibration the profile, and writes it to the profile file.
        /// </summary>
        public static void FinalizeCalibrationResults()
        {
            profilePath = ProfilePath;
            profile = pendingCalibration;
            pendingCalibration = null;
            Directory.CreateDirectory(Path.GetDirectoryName(profilePath));
            File.WriteAllText(profilePath, JsonSerializer.Serialize(profile.SelectMany(set => set.Value.SelectMany(frequency => frequency.Value
                .Select(level => new Point(set.Key.Item1, set.Key.Item2, frequency.Key, level.Key, level.Value))))));
        }

        /// <summary>
        /// Drops the values of a calibration that has not been finalized; the profile stays.
        /// </summary>
        public static void DropCalibrationResults(Source source) => pendingCalibration = null;

        public static bool HasCalibrationProfile() => CurrentProfile != null;

        private static string ProfilePath => Path.Combine(UnityEngine.Application.persistentDataPath, "calibration.json");

        /// <summary>
        /// The profile of the data folder, read from its file the first time it is needed.
        /// </summary>
        private static Profile CurrentProfile
        {
            get
            {
                if (profilePath != ProfilePath)
                {
                    profilePath = ProfilePath;
                    profile = null;
                    if (File.Exists(profilePath))
                    {
                        profile = new Profile();
                        foreach (Point point in JsonSerializer.Deserialize<Point[]>(File.ReadAllText(profilePath)))
                        {
                            Add(profile, point.LevelHL, point.Set, point.Frequency, point.Channel, point.RMS);
                        }
                    }
                }
                return profile;
            }
        }

        public static void InitiateValidation(RETSPL headphoneRETSPL)
        {
            retspl = headphoneRETSPL;
            pendingValidation = new ValidationResults();
        }

        public static void PushValidationValue(double levelHL, CalibrationSet set, double frequency, AudioChannel channel, double expectedRMS, double measuredLevelHL) =>
            pendingValidation.Add(set, frequency, levelHL, channel, measuredLevelHL);

        public static ValidationResults FinalizeValidationResults()
        {
            ValidationResults results = pendingValidation;
            pendingValidation = null;
            return results;
        }

        public static void DropValidationResults() => pendingValidation = null;

        public static double GetLevelSPL(Source source, double frequency, double levelHL) => levelHL + retspl.GetRETSPL(frequency);

        public static double GetLevelHL(Source source, double frequency, double levelSPL) => levelSPL - retspl.GetRETSPL(frequency);

        /// <summary>
        /// The RMS for a level, from the profile: at each frequency from the nearest calibrated
        /// level, at 20 dB a decade of RMS; between frequencies on a log scale. Where the profile
        /// has nothing for the set and channel, the RMS of the nominal level.
        /// </summary>
        public static double EstimateRMS(Source source, CalibrationSet set, AudioChannel channel, double frequency, double levelHL)
        {
            if (CurrentProfile?.TryGetValue((set, channel), out var byFrequency) != true)
            {
                return Math.Pow(10, (GetLevelSPL(source, frequency, levelHL) - NOMINAL_LEVEL_SPL) / 20);
            }
            double AtFrequency(double f)
            {
                double nearest = byFrequency[f].Keys.OrderBy(level => Math.Abs(level - levelHL)).First();
                return byFrequency[f][nearest] * Math.Pow(10, (levelHL - nearest) / 20);
            }
            double below = byFrequency.Keys.LastOrDefault(f => f <= frequency, byFrequency.Keys.First());
            double above = byFrequency.Keys.FirstOrDefault(f => f >= frequency, byFrequency.Keys.Last());
            if (below >= above)
            {
                return AtFrequency(below);
            }
            double t = Math.Log(frequency / below) / Math.Log(above / below);
            return Math.Exp((1 - t) * Math.Log(AtFrequency(below)) + t * Math.Log(AtFrequency(above)));
        }
    }
}
