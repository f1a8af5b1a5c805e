// Toolkit replacement (BGC.Audio.Audiometry): the levels a validation measured, by set, frequency
// and attempted level, for each ear; NaN where an ear was not measured.
using System.Collections.Generic;
using System.Linq;

namespace BGC.Audio.Audiometry
{
    public class ValidationResults
    {
        public FrequencyPoints PureTone { get; } = new FrequencyPoints();
        public FrequencyPoints Narrowband { get; } = new FrequencyPoints();
        public LevelPoints Broadband { get; } = new LevelPoints();

        internal void Add(AudiometricCalibration.CalibrationSet set, double frequency, double attemptedLevelHL, AudioChannel channel, double levelHL)
        {
            LevelPoints levels = set == AudiometricCalibration.CalibrationSet.BROADBAND ? Broadband
                : (set == AudiometricCalibration.CalibrationSet.PURETONE ? PureTone : Narrowband).At(frequency);
            LevelPoint point = levels.At(attemptedLevelHL);
            if (channel == AudioChannel.LEFT)
            {
                point.LeftLevelHL = levelHL;
            }
            else
            {
                point.RightLevelHL = levelHL;
            }
        }
    }

    public class FrequencyPoints
    {
        public List<FrequencyPoint> Points { get; } = new List<FrequencyPoint>();

        internal LevelPoints At(double frequency)
        {
            FrequencyPoint point = Points.FirstOrDefault(p => p.Frequency == frequency);
            if (point == null)
            {
                Points.Add(point = new FrequencyPoint { Frequency = frequency });
            }
            return point.Levels;
        }
    }

    public class FrequencyPoint
    {
        public double Frequency { get; set; }
        public LevelPoints Levels { get; } = new LevelPoints();
    }

    public class LevelPoints
    {
        public List<LevelPoint> Points { get; } = new List<LevelPoint>();

        internal LevelPoint At(double attemptedLevelHL)
        {
            LevelPoint point = Points.FirstOrDefault(p => p.AttemptedLevelHL == attemptedLevelHL);
            if (point == null)
            {
                Points.Add(point = new LevelPoint { AttemptedLevelHL = attemptedLevelHL });
            }
            return point;
        }
    }

    public class LevelPoint
    {
        public double AttemptedLevelHL { get; set; }
        public double LeftLevelHL { get; set; } = double.NaN;
        public double RightLevelHL { get; set; } = double.NaN;
    }
}
