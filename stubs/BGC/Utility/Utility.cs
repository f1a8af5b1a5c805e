// Toolkit replacement (BGC.Utility): the epoch clock and enum helpers.
using System;
using LightJson;

namespace BGC.Utility
{
    public static class Epoch
    {
        private static readonly double startSeconds = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000.0;

        /// <summary>
        /// Seconds since 1970: the wall clock at start plus the frame loop's time, so logged times
        /// follow the simulated clock.
        /// </summary>
        public static double Time => startSeconds + UnityEngine.Time.timeAsDouble;
    }

    public static class EnumUtility
    {
        /// <summary>
        /// Maps each value's number to its name.
        /// </summary>
        public static JsonObject ToJsonObject<T>() where T : Enum
        {
            var json = new JsonObject();
            foreach (T value in Enum.GetValues(typeof(T)))
            {
                json.Add(Convert.ToInt32(value).ToString(), value.ToString());
            }
            return json;
        }
    }
}
