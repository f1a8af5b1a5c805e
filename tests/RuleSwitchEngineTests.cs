/*
 * Plays the rule-switch task through its screens and checks the stages it visits and the trial and
 * summary logs it writes. Play reads each screen, presses Play on instruction screens, and answers
 * each live trial by a policy that receives the global trial number and the current stage title.
 * The tests vary that policy to force remedial stages, errors and timeouts, then check the log
 * columns against what the policy predicts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class RuleSwitchEngineTests : SceneTest
{
    /// <summary>
    /// OtherRule answers as the rule not in force would, and None gives no answer so the trial
    /// times out.
    /// </summary>
    private enum Answer { Right, Wrong, OtherRule, None }

    /// <summary>
    /// Plays from the screen until the done screen or the stop title: Play on each instruction
    /// screen, each trial answered as the choice for its number and stage says. Returns the titles.
    /// </summary>
    private List<string> Play(Func<int, string, Answer> choose, string stopTitle = null)
    {
        // The loop stops once 20 instruction titles have been seen and then throws, so a task that
        // keeps repeating stages fails the test instead of looping.
        var titles = new List<string>();
        // Counts trials across all stages and is never reset, so policies see a global trial
        // number.
        int trial = 0;
        while (titles.Count < 20)
        {
            string screen = Run("show");
            Match stim = Regex.Match(screen, @"Stimulus \[(red|blue)(Circle|Square)\]");
            Match rule = Regex.Match(screen, "Rule \"(\\w+)\"");
            // The done screen ends play and returns every title seen so far.
            if (screen.Contains("All done!"))
            {
                return titles;
            }
            if (screen.Contains("Play (button)"))
            {
                // The title read here stays the current stage for every trial until the next
                // instruction screen.
                titles.Add(Regex.Match(screen, "Title \"([^\"]*)\"").Groups[1].Value);
                if (titles.Last() == stopTitle)
                {
                    return titles;
                }
                Run("click Play");
            }
            else if (stim.Success && rule.Success && !screen.Contains("(disabled)"))
            {
                // Under Color, red goes left; under Shape, a square goes left. The value other is
                // the side the rule not in force would pick: for example, a red square under Shape
                // gives left true and other true, so both rules agree.
                bool byColor = rule.Groups[1].Value == "Color";
                bool left = byColor ? stim.Groups[1].Value == "red" : stim.Groups[2].Value == "Square";
                bool other = byColor ? stim.Groups[2].Value == "Square" : stim.Groups[1].Value == "red";
                Answer answer = choose(++trial, titles.Last());
                // None waits 15 seconds so the trial times out; otherwise Right, Wrong or
                // OtherRule picks the side, so for example Wrong with left true clicks Right.
                Run(answer == Answer.None ? "wait 15"
                    : (answer == Answer.Right ? left : answer == Answer.Wrong ? !left : other) ? "click Left" : "click Right");
            }
            else
            {
                // Screens with a disabled control or no live trial are waited through in
                // half-second steps.
                Run("wait 0.5");
            }
        }
        throw new InvalidOperationException("The task did not end.");
    }

    private string[] Log(string name) => LogLines(name);

    [Fact]
    public void TheTaskRunsToDoneScoringAndLoggingEveryAssessmentTrial()
    {
        Start("ruleswitch");
        // The policy times out the first Color Practice trial and answers the other practices
        // correctly. In the assessment it answers wrong on n ending in 0, by the other rule on n
        // ending in 1, not at all on multiples of 17, and correctly otherwise, checked in that
        // order.
        List<string> titles = Play((n, stage) => stage == "Color Practice" && n == 1 ? Answer.None
            : stage != "Mixed Assessment" ? Answer.Right
            : n % 10 == 0 ? Answer.Wrong : n % 10 == 1 ? Answer.OtherRule : n % 17 == 0 ? Answer.None : Answer.Right);
        // The early timeout adds Color Remedial, and since no other practice error happens, no
        // other remedial stage appears.
        Assert.Equal(new[] { "Rule Switch", "Color Practice", "Color Remedial", "Shape Practice", "Mixed Practice", "Mixed Assessment" }, titles);

        // Two header lines and one trailing line are skipped, leaving 72 assessment trials: 20
        // color, 20 shape and 32 mixed.
        string[][] trials = Log("RuleSwitch").Skip(2).SkipLast(1).Select(l => l.Split('|')).ToArray();
        Assert.Equal(72, trials.Length);
        Assert.All(trials.Take(20), t => Assert.Equal(("ColorAssessment", "Color"), (t[0], t[2])));
        Assert.All(trials.Skip(20).Take(20), t => Assert.Equal(("ShapeAssessment", "Shape"), (t[0], t[2])));
        Assert.All(trials.Skip(40), t => Assert.Equal("MixedAssessment", t[0]));
        for (int i = 0; i < trials.Length; i++)
        {
            Assert.Equal(i.ToString(), trials[i][1]);
            // Column 9 is true exactly when the rule differs from the previous trial's rule; the
            // first trial never counts.
            Assert.Equal(i > 0 && trials[i][2] != trials[i - 1][2], bool.Parse(trials[i][9]));
            // Twenty trials are played before the assessment, so log index i is global trial i +
            // 21; for example, index 9 is trial 30, which gets a wrong answer.
            int n = i + 21;
            bool expected = n % 10 == 0 ? false : n % 10 == 1 ? bool.Parse(trials[i][5]) : n % 17 != 0;
            Assert.Equal(expected, bool.Parse(trials[i][8]));
            // An OtherRule answer is correct only when column 5 is true; trial 51 is a multiple of
            // 17 but ends in 1, so OtherRule wins and column 12 stays under 15.
            Assert.Equal(n % 17 == 0 && n % 10 > 1, double.Parse(trials[i][12]) >= 15);
        }

        string[] summary = Log("RuleSwitchSummary")[1].Split('|');
        // Columns 23 to 25 must sum to all 72 trials: the first equals the correct count, and the
        // third equals the number of trials whose column 6 reads MAX.
        int[] totals = summary.Skip(23).Take(3).Select(int.Parse).ToArray();
        Assert.Equal(72, totals.Sum());
        Assert.Equal(trials.Count(t => t[8] == "true"), totals[0]);
        Assert.Equal(trials.Count(t => t[6] == "MAX"), totals[2]);
        // Columns 13 and 18 together add up to the correct count.
        Assert.Equal(totals[0], int.Parse(summary[13]) + int.Parse(summary[18]));
    }

    [Fact]
    public void ShapesFirstPutsTheShapeBlockFirst()
    {
        // The shapesfirst argument swaps the order of the first two assessment blocks.
        Start("ruleswitch", "shapesfirst");
        Play((n, stage) => Answer.Right);
        string[][] trials = Log("RuleSwitch").Skip(2).SkipLast(1).Select(l => l.Split('|')).ToArray();
        Assert.All(trials.Take(20), t => Assert.Equal(("ShapeAssessment", "Shape"), (t[0], t[2])));
        Assert.All(trials.Skip(20).Take(20), t => Assert.Equal(("ColorAssessment", "Color"), (t[0], t[2])));
    }

    [Fact]
    public void MixedPracticeAllowsOneErrorWhereASingleRuleAllowsNone()
    {
        Start("ruleswitch");
        // Wrong answers at trials 5 and 13 bring a Shape Remedial but no Color Remedial; stopping
        // at the Mixed Assessment title skips the assessment itself.
        List<string> titles = Play((n, stage) => n == 5 || n == 13 ? Answer.Wrong : Answer.Right, "Mixed Assessment");
        Assert.Equal(new[] { "Rule Switch", "Color Practice", "Shape Practice", "Shape Remedial", "Mixed Practice", "Mixed Assessment" }, titles);

        Start("ruleswitch");
        // Answering every even-numbered Mixed Practice trial wrong adds a Mixed Remedial before
        // the assessment.
        titles = Play((n, stage) => stage == "Mixed Practice" && n % 2 == 0 ? Answer.Wrong : Answer.Right, "Mixed Assessment");
        Assert.Equal(new[] { "Rule Switch", "Color Practice", "Shape Practice", "Mixed Practice", "Mixed Remedial", "Mixed Assessment" }, titles);
    }
}
