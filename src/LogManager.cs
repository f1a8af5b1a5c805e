/*
 * Writes a rule switch summary as a one-line log. LogRuleSwitchSummary builds 28 column names,
 * creates a SummaryLog named "RuleSwitchSummary" with them, and writes its values as one line.
 * SummaryLog gives the base Logger the column list under the "default" key and an empty value
 * mapping. Its constructor reads ApplicationData, PlayerData, BGCScience and SettingsMenu values
 * at the moment it is created, so each summary carries the run settings current at that time.
 */
using BGC.IO.Logging;
using BGC.Users;
using LightJson;
using Study;

/// <summary>
/// Logs that hold a single summary line, each written and closed at once.
/// </summary>
public static class LogManager
{
    private class SummaryLog : Logger
    {
        /// <summary>
        /// The column names in write order; the values passed to Write must follow the same order
        /// and count.
        /// </summary>
        private readonly JsonArray columns;

        public override string Name { get; }

        public SummaryLog(string name, JsonArray columns) : base(ApplicationData.Name, ApplicationData.Version, PlayerData.LoggingName, BGCScience.Organization, BGCScience.Study, SettingsMenu.BatteryNumber, new int[] { SettingsMenu.RunNumber }, BGCScience.PushLogs, "|")
        {
            Name = name;
            this.columns = columns;
        }

        protected override JsonObject ConstructColumnMapping() => new JsonObject { { "default", columns } };

        protected override JsonObject ConstructValueMapping() => new JsonObject();

        /// <summary>
        /// Pushes the values as a single line and then closes the file, passing the same push
        /// setting given to the base constructor, so each SummaryLog instance holds one line.
        /// </summary>
        public void Write(params JsonValue[] values)
        {
            PushLine(values);
            CloseFile(BGCScience.PushLogs);
        }
    }

    public static void LogRuleSwitchSummary(
        double startTime, double endTime, JsonObject stageInfo,
        int colorHits, int colorMisses, int colorNoResponses, double colorAccuracy, double colorMeanReactionTime,
        int shapeHits, int shapeMisses, int shapeNoResponses, double shapeAccuracy, double shapeMeanReactionTime,
        int switchHits, int switchMisses, int switchNoResponses, double switchAccuracy, double switchMeanReactionTime,
        int nonSwitchHits, int nonSwitchMisses, int nonSwitchNoResponses, double nonSwitchAccuracy, double nonSwitchMeanReactionTime,
        int totalHits, int totalMisses, int totalNoResponses, double totalAccuracy, double totalMeanReactionTime)
    {
        // Three fixed columns, then five groups of five measures: 3 + 25 = 28 columns. The values
        // in the Write call below follow this group-then-measure order. For example, group
        // "non_switch" and measure "mean_hit_reaction_time" give the column
        // "non_switch_mean_hit_reaction_time".
        var columns = new JsonArray("start_time", "end_time", "stage_info");
        foreach (string group in new[] { "color", "shape", "switch", "non_switch", "total" })
        {
            foreach (string measure in new[] { "hits", "misses", "no_responses", "accuracy", "mean_hit_reaction_time" })
            {
                columns.Add($"{group}_{measure}");
            }
        }
        // Adding a parameter means adding its column in the matching position, or the values shift
        // under the wrong names.
        new SummaryLog("RuleSwitchSummary", columns).Write(
            startTime, endTime, stageInfo,
            colorHits, colorMisses, colorNoResponses, colorAccuracy, colorMeanReactionTime,
            shapeHits, shapeMisses, shapeNoResponses, shapeAccuracy, shapeMeanReactionTime,
            switchHits, switchMisses, switchNoResponses, switchAccuracy, switchMeanReactionTime,
            nonSwitchHits, nonSwitchMisses, nonSwitchNoResponses, nonSwitchAccuracy, nonSwitchMeanReactionTime,
            totalHits, totalMisses, totalNoResponses, totalAccuracy, totalMeanReactionTime);
    }
}
