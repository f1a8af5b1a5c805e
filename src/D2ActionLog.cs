using BGC.IO.Logging;
using BGC.Users;
using BGC.Utility;
using LightJson;
using Stimuli;
using Study;

/// <summary>
/// The action log of the D2 task: a line for each glyph marked or unmarked, each Next and each
/// timeout, between a start line with the stage's settings and an end line.
/// </summary>
public class D2ActionLog : Logger
{
    public override string Name => "D2Action";

    public D2ActionLog() : base(ApplicationData.Name, ApplicationData.Version, PlayerData.LoggingName, BGCScience.Organization, BGCScience.Study, SettingsMenu.BatteryNumber, new int[] { SettingsMenu.RunNumber }, BGCScience.PushLogs, "|") { }

    protected override JsonObject ConstructColumnMapping()
    {
        JsonObject columnTypeMapping = new JsonObject();

        // The order here must match the argument order passed to PushLine in LogD2Action.
        columnTypeMapping.Add("default", new JsonArray
        {
            "state",
            "action",
            "row",
            "position",
            "stimulus",
            "reaction_time",
            "description",
            "is_target",
            "time"
        });
        columnTypeMapping.Add("start", new JsonArray { "event", "time", "stim_set", "stage_info" });
        columnTypeMapping.Add("end", new JsonArray { "event", "time" });

        return columnTypeMapping;
    }

    /// <summary>
    /// An action is the glyph's new state (0 unmarked, 1 marked), 8 a Next press or 9 a row's
    /// timeout.
    /// </summary>
    protected override JsonObject ConstructValueMapping()
    {
        return new JsonObject
        {
            { "action", new JsonObject { { "0", "UNMARK" }, { "1", "MARK" }, { "8", "NEXT" }, { "9", "TIMEOUT" } } },
            { "stimulus", EnumUtility.ToJsonObject<D2StimulusSet.D2Stim>() },
            { "stim_set", EnumUtility.ToJsonObject<StimSet>() }
        };
    }

    public void LogD2ActionStart(StimSet stimSet, JsonObject stageInfo) => PushLine("start", Epoch.Time, (int)stimSet, stageInfo);

    public void LogD2Action(string state, int action, int row, int position, int stimulus, double reactionTime, string description, bool isTarget, double time)
    {
        PushLine(state, action, row, position, stimulus, reactionTime, description, isTarget, time);
    }

    public void LogD2ActionEnd() => PushLine("end", Epoch.Time);
}
