using System.IO;
using System.Linq;
using System.Text;

/// <summary>
/// The near-transfer trial log. "trial &lt;block&gt; &lt;trial&gt; &lt;n-level&gt; &lt;correct&gt; &lt;stim type&gt; &lt;set&gt;
/// &lt;image&gt; &lt;timed out&gt; &lt;presentation&gt; &lt;response&gt; &lt;expire&gt;" logs a trial; "close" closes the log
/// and prints its path and text.
/// </summary>
public class NearTransferScene : Scene
{
    private readonly NearTransferLog log = new NearTransferLog();

    public override bool Handle(string[] words, StringBuilder output)
    {
        switch (words[0])
        {
            case "trial":
                Call(log, nameof(log.LogNearTransferTrial), words.Skip(1).ToArray());
                return true;
            case "close":
                log.CloseFile(true);
                output.AppendLine(log.FilePath).Append(File.ReadAllText(log.FilePath));
                return true;
            default:
                return false;
        }
    }
}
