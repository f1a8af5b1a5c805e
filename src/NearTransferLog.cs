/*
 * Writes one pipe-delimited log row per NearTransfer trial. The ten columns are declared under the
 * "default" mapping, and LogNearTransferTrial fills them in the same order. Stimulus types are
 * written as integers, and the value mapping lets readers turn them back into enum names.
 */
using BGC.IO.Logging;
using Study;
using BGC.Users;
using LightJson;
using Stimuli;
using BGC.Utility;

/// <summary>
/// The logger for the NearTransfer game.
/// </summary>
public class NearTransferLog : Logger
{
    public override string Name => "NearTransfer";

    /// <summary>
    /// The run number is passed as a one-element array, and "|" is the field delimiter.
    /// </summary>
    public NearTransferLog() : base(ApplicationData.Name, ApplicationData.Version, PlayerData.LoggingName, BGCScience.Organization, BGCScience.Study, SettingsMenu.BatteryNumber, new int[] { SettingsMenu.RunNumber }, BGCScience.PushLogs, "|") { }

    protected override JsonObject ConstructColumnMapping()
    {
        JsonObject columnTypeMapping = new JsonObject();

        columnTypeMapping.Add("default", new JsonArray
        {
            "block",
            "trial",
            "n_level",
            "is_correct",
            "stim_type",
            "image",
            "timed_out",
            "presentation_time",
            "response_time",
            "expire_time"
        });

        return columnTypeMapping;
    }

    protected override JsonObject ConstructValueMapping()
    {
        JsonObject valueMapping = new JsonObject();

        // Pairs the stim_type column with the StimulusType enum's value table, matching the
        // integer cast in LogNearTransferTrial.
        valueMapping.Add("stim_type", EnumUtility.ToJsonObject<StimulusType>());

        return valueMapping;
    }

    public void LogNearTransferTrial(
        int blockNumber,
        int trialNumber,
        int currentNBackLevel,
        bool isCorrect,
        StimulusType stimulusType,
        NearTransferSet stimulusSet,
        StimulusImage stimulusImage,
        bool timedOut,
        double revealTime,
        double responseTime,
        double timeoutTime
    )
    {
        // Values must stay in the column order above. The image column gets a readable name, e.g.
        // Animals with Image2 logs "Sheep".
        PushLine(
            blockNumber,
            trialNumber,
            currentNBackLevel,
            isCorrect,
            (int)stimulusType,
            stimulusSet.GetStimulusName(stimulusImage),
            timedOut,
            revealTime,
            responseTime,
            timeoutTime
        );
    }
}
