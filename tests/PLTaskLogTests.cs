/*
 * Starts the PL scene and runs one trial of each of four tasks. It then reads each task's log,
 * which holds a JSON header with a shared viewing distance and DPI, followed by the trial as a
 * pipe-separated line in that task's own column order.
 */
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

public class PLTaskLogTests : SceneTest
{
    [Fact]
    public void EachLogWritesItsHeaderAndATrialInItsColumnOrder()
    {
        Start("pl");
        string output = Run(
            "ab 1 0 1 false 4 0.5 0.1 0 90 0.5 0.2 1.1 0.5 step=2",
            "landoltc 2 2 2 true 0.5 1 -1 15 0.5 0.2 0.8 0.5",
            "periphery 3 3 1 2 false 4 0.5 0.1 0 90 45 0.5 0.1 0.2 0.3 0.2 1.2 0.5",
            "tl 4 2 1 1 true 0.5 0.2 0.1 0.1 0.1 0.9 0.5 1,2 a=x",
            "close");

        // Output lines ending in .txt are the log paths, in the order the tasks ran; the TaskType
        // check below relies on that order.
        string[] paths = output.Split('\n').Where(l => l.EndsWith(".txt")).ToArray();
        string[][] files = paths.Select(File.ReadAllLines).ToArray();
        JsonNode[] headers = files.Select(f => JsonNode.Parse(f[0])).ToArray();
        Assert.Equal(new[] { "AB Task", "Landolt C Task", "Periphery Task", "TL Task" }, headers.Select(h => (string)h["TaskType"]));
        Assert.All(headers, h => Assert.Equal(57.0, (double)h["Distance"]));
        Assert.All(headers, h => Assert.Equal(96.0, (double)h["DPI"]));
        Assert.Equal("FixedStimulusSize", (string)headers[1]["Assessment"]["TaskConfiguration"]["StimulusSize"]["Type"]);
        Assert.Equal("PL Assessment", (string)headers[2]["ScriptContext"]["Script"]);

        // A trailing key=value token becomes a JSON object, or {} when there is none, and the
        // comma list in the tl trial becomes a JSON array.
        Assert.Equal("1|0|1|false|4|0.5|0.1|0|90|0.5|0.2|1.1|0.5|{\"step\":2}", files[0][1]);
        Assert.Equal("2|2|2|true|0.5|1|-1|15|0.5|0.2|0.8|0.5|{}", files[1][1]);
        Assert.Equal("3|3|1|2|false|4|0.5|0.1|0|90|45|0.5|0.1|0.2|0.3|0.2|1.2|0.5|{}", files[2][1]);
        Assert.Equal("4|2|1|1|true|0.5|0.2|0.1|0.1|0.1|0.9|0.5|[1,2]|{\"a\":\"x\"}", files[3][1]);
    }
}
