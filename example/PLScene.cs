using System.IO;
using System.Linq;
using System.Text;
using BGC.IO.Logging;
using LightJson;
using PL;
using Stimuli.PL;

/// <summary>
/// An assessment holding a Landolt C task, a script context and the four perceptual-learning trial
/// logs. "ab", "landoltc", "periphery" and "tl" each log a trial from the values typed, in the
/// order of the log's columns, Parameters as key=value words (and TL's Stimuli as comma-separated
/// numbers); "close" closes all four and prints each file.
/// </summary>
public class PLScene : Scene
{
    private readonly Logger[] logs;

    public PLScene()
    {
        var assessment = new PLAssessmentInfo();
        var scriptContext = new JsonObject { { "Script", "PL Assessment" } };
        logs = new Logger[]
        {
            new ABTaskLog("ABTask", assessment, scriptContext),
            new LandoltCTaskLog("LandoltCTask", assessment, scriptContext),
            new PeripheryTaskLog("PeripheryTask", assessment, scriptContext),
            new TLTaskLog("TLTask", assessment, scriptContext)
        };
    }

    public override bool Handle(string[] words, StringBuilder output)
    {
        string[] values = words.Skip(1).ToArray();
        switch (words[0])
        {
            case "ab":
                Call(logs[0], nameof(ABTaskLog.LogABTrial), values);
                return true;
            case "landoltc":
                Call(logs[1], nameof(LandoltCTaskLog.LogLandoltCTrial), values);
                return true;
            case "periphery":
                Call(logs[2], nameof(PeripheryTaskLog.LogPeripheryTrial), values);
                return true;
            case "tl":
                Call(logs[3], nameof(TLTaskLog.LogTLTrial), values);
                return true;
            case "close":
                foreach (Logger log in logs)
                {
                    log.CloseFile(true);
                    output.AppendLine(log.FilePath).Append(File.ReadAllText(log.FilePath));
                }
                return true;
            default:
                return false;
        }
    }
}
