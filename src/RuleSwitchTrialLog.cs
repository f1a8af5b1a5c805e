/*
 * Writes the rule switch task's trial log through the Logger base, which opens the file and writes
 * the header on the first pushed line. RuleSwitchTrialStart writes a start line with the current
 * epoch time and the stage's settings. LogRuleSwitchTrial writes one line of thirteen values per
 * trial. RuleSwitchTrialEnd writes the end line. Lines carry no column names, so a reader matches
 * each line's values by position to the column mapping in the header.
 */
using BGC.IO.Logging;
using BGC.Users;
using BGC.Utility;
using LightJson;
using Study;

/// <summary>
/// The trial log of the rule switch task: a line for each assessment trial, between a start line
/// with the stage's settings and an end line.
/// </summary>
public class RuleSwitchTrialLog : Logger
{
    public override string Name => "RuleSwitch";

    /// <summary>
    /// The user, study, battery and run values are read here, once, so later changes to those
    /// settings do not reach this log's header.
    /// </summary>
    public RuleSwitchTrialLog() : base(ApplicationData.Name, ApplicationData.Version, PlayerData.LoggingName, BGCScience.Organization, BGCScience.Study, SettingsMenu.BatteryNumber, new int[] { SettingsMenu.RunNumber }, BGCScience.PushLogs, "|") { }

    protected override JsonObject ConstructColumnMapping()
    {
        JsonObject columnTypeMapping = new JsonObject();

        // The order here must match the argument order passed to PushLine in LogRuleSwitchTrial.
        columnTypeMapping.Add("default", new JsonArray
        {
            "assessment_block",
            "trial_index",
            "problem_type",
            "stim_color",
            "stim_shape",
            "congruent",
            "response_color",
            "response_shape",
            "correct",
            "switch",
            "presentation_time",
            "response_time",
            "reaction_time"
        });
        columnTypeMapping.Add("start", new JsonArray { "event", "time", "stage_info" });
        columnTypeMapping.Add("end", new JsonArray { "event", "time" });

        return columnTypeMapping;
    }

    /// <summary>
    /// An empty value mapping means each value is written as it is, with no lookup table.
    /// </summary>
    protected override JsonObject ConstructValueMapping() => new JsonObject();

    public void RuleSwitchTrialStart(JsonObject stageInfo) => PushLine("start", Epoch.Time, stageInfo);

    public void LogRuleSwitchTrial(
        string assessmentBlock,
        int trialIndex,
        string problemType,
        string stimColor,
        string stimShape,
        bool congruent,
        string responseColor,
        string responseShape,
        bool correct,
        bool isSwitch,
        double presentationTime,
        double responseTime,
        double reactionTime
    )
    {
        // Strings are written as they are, and bools and numbers as compact JSON text, such as
        // true or 0.5, joined by "|".
        PushLine(assessmentBlock, trialIndex, problemType, stimColor, stimShape, congruent, responseColor, responseShape,
            correct, isSwitch, presentationTime, responseTime, reactionTime);
    }

    public void RuleSwitchTrialEnd() => PushLine("end", Epoch.Time);
}
