/*
 * Walks the letter-number span scene through its stages and checks its texts. Each Play click
 * moves one stage, from the explanation through practice and assessment to the results, and Menu
 * on the results screen advances the battery stage by one. Other tests check the shuffle wording,
 * the remedial text and how the finish template's placeholders are filled.
 */
using Xunit;

public class LetterNumberSpanStatsTests : SceneTest
{
    [Fact]
    public void PlayWalksTheStagesToTheResultsAndMenuAdvancesTheBattery()
    {
        Start("letternumber");
        Assert.Contains("Label \"Next\"", Run("show"));
        Assert.Contains("Label \"Practice\"", Run("click Play"));
        Assert.Contains("Well done!", Run("click Play"));
        string assessment = Run("click Play");
        Assert.Contains("Try your best", assessment);
        // The assessment screen offers no Menu.
        Assert.DoesNotContain("Menu", assessment);

        string results = Run("click Play");
        Assert.Contains("Title \"Congratulations!\"", results);
        Assert.Contains("Label \"Replay Full\"", results);
        Assert.Contains("Label \"Continue\"", results);
        int stage = BatteryManager.CurrentStage;
        Run("click Menu");
        // Menu moves BatteryManager to the next stage, and the following Play shows that stage's
        // text.
        Assert.Equal(stage + 1, BatteryManager.CurrentStage);
        Assert.Contains("Remember and sort", Run("click Play"));
    }

    [Fact]
    public void AShuffledTestGetsTheShuffleWording()
    {
        Start("letternumber", "shuffle");
        Assert.Contains("random number of characters", Run("click Play", "click Play", "click Play"));
    }

    [Fact]
    public void TheRemedialTextComesBeforeThePracticeTextOnlyWhenAsked()
    {
        Start("letternumber");
        // Line breaks appear escaped in the dump; the remedial sentence comes first, then the
        // example.
        Assert.Contains("Text \"It looks like there were a couple errors.  Go ahead and try it again.\\n\\nExample:", Run("instructions Practice remedial"));
        Assert.Contains("Text \"Example:", Run("instructions Practice"));
    }

    [Fact]
    public void ThePlaceholdersAreReplacedAndAnUnknownOneStays()
    {
        Start("letternumber");
        // The stats command takes the hit, miss and no-response counts in that order.
        Assert.Contains("Text \"Hits: 12\\n\\nMisses: 3\\nNo Response: 1\"", Run("stats 12 3 1"));

        var configuration = BatteryManager.GetConfiguration<LetterNumberSpanStats.ConfigurationOptions>();
        string template = configuration.FinishTextField;
        // {M} takes the miss count, 3, and the unknown {X} is left as written; the finally block
        // puts the template back on the configuration fetched from BatteryManager, so tests after
        // this one see it unchanged.
        configuration.FinishTextField = "{M} of {X}";
        try
        {
            Assert.Contains("Text \"3 of {X}\"", Run("stats 12 3 1"));
        }
        finally
        {
            configuration.FinishTextField = template;
        }
    }
}
