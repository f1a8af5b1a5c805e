/*
 * Checks three things: the quit button stays hidden until it gets a label, tapping it when
 * labelled Quit aborts the battery, and clicking it under any other label moves on exactly one
 * stage.
 */
using Xunit;

public class QuitAssessmentButtonTests : SceneTest
{
    [Fact]
    public void QuitAbortsTheBatteryAndAnyOtherLabelAdvancesIt()
    {
        Start("quit");
        Assert.DoesNotContain("QuitButton", Run("show"));

        Assert.Contains("Label \"Quit\"", Run("label Quit", "tap QuitButton"));
        Assert.True(BatteryManager.Aborted);

        int stage = BatteryManager.CurrentStage;
        Run("label Continue", "click QuitButton");
        Assert.Equal(stage + 1, BatteryManager.CurrentStage);
    }
}
