/*
 * Runs three near-transfer trials and checks the log they produce: a JSON header line, then one
 * pipe-separated line per trial, where the three stimulus words become a type code and a name
 * looked up from the set.
 */
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

public class NearTransferLogTests : SceneTest
{
    [Fact]
    public void EachTrialIsOneLineWithTheStimulusNameFromItsSet()
    {
        Start("neartransfer");
        string output = Run(
            "trial 1 2 3 true Dog Vehicles Image3 false 1.5 2.25 3",
            "trial 1 3 3 false Mixed Animals Blank true 4 5 6",
            "trial 2 1 2 true Letter Audio 12 false 7 8 9",
            "close");

        // The run's first output line is the log's path.
        string[] lines = File.ReadAllLines(output.Split('\n')[0].Trim());
        JsonNode header = JsonNode.Parse(lines[0]);
        Assert.Equal(10, header["column_mapping"]["default"].AsArray().Count);
        Assert.Equal("Mixed", (string)header["value_mapping"]["stim_type"]["2"]);
        // Eleven tokens become ten columns: for example, Mixed Animals Blank gives code 2 and the
        // name Blank, and Letter Audio 12 gives code 3 with an empty name.
        Assert.Equal(new[]
        {
            "1|2|3|true|0|FireTruck|false|1.5|2.25|3",
            "1|3|3|false|2|Blank|true|4|5|6",
            "2|1|2|true|3||false|7|8|9"
        }, lines.Skip(1));
    }
}
