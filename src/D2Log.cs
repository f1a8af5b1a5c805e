using BGC.IO.Logging;
using BGC.Users;
using BGC.Utility;
using LightJson;
using Stimuli;
using Study;

/// <summary>
/// The trial log of the D2 task: a line for each scored row, between a start line with the stage's
/// settings and an end line.
/// </summary>
public class D2Log : Logger
{
    public override string Name => "D2Trial";

    public D2Log() : base(ApplicationData.Name, ApplicationData.Version, PlayerData.LoggingName, BGCScience.Organization, BGCScience.Study, SettingsMenu.BatteryNumber, new int[] { SettingsMenu.RunNumber }, BGCScience.PushLogs, "|") { }

    protected override JsonObject ConstructColumnMapping()
    {
        JsonObject columnTypeMapping = new JsonObject();

        // The order here must match the argument order passed to PushLine in LogD2Trial.
        columnTypeMapping.Add("default", new JsonArray
        {
            "state",
            "row",
            "items",
            "hits",
            "misses",
            "false_alarms",
            "correct_rejections",
            "perfect",
            "time"
        });
        columnTypeMapping.Add("start", new JsonArray { "event", "time", "stim_set", "stage_info" });
        columnTypeMapping.Add("end", new JsonArray { "event", "time" });

        return columnTypeMapping;
    }

    protected override JsonObject ConstructValueMapping() => new JsonObject { { "stim_set", EnumUtility.ToJsonObject<StimSet>() } };

    public void LogD2TrialStart(StimSet stimSet, JsonObject stageInfo) => PushLine("start", Epoch.Time, (int)stimSet, stageInfo);

    public void LogD2Trial(string state, int row, int items, int hits, int misses, int falseAlarms, int correctRejections, bool perfect, double time)
    {
        PushLine(state, row, items, hits, misses, falseAlarms, correctRejections, perfect, time);
    }

    public void LogD2TrialEnd() => PushLine("end", Epoch.Time);
}
