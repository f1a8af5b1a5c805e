using System;
using System.Globalization;
using System.IO;
using System.Text;
using Stimuli;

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
                log.LogNearTransferTrial(int.Parse(words[1]), int.Parse(words[2]), int.Parse(words[3]), bool.Parse(words[4]),
                    Enum.Parse<StimulusType>(words[5], true), Enum.Parse<NearTransferSet>(words[6], true), Enum.Parse<StimulusImage>(words[7], true),
                    bool.Parse(words[8]), Number(words[9]), Number(words[10]), Number(words[11]));
                return true;
            case "close":
                log.CloseFile(true);
                output.AppendLine(log.FilePath).Append(File.ReadAllText(log.FilePath));
                return true;
            default:
                return false;
        }
    }

    private static double Number(string word) => double.Parse(word, CultureInfo.InvariantCulture);
}
