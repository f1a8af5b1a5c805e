using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class D2EngineTests : SceneTest
{
    /// <summary>
    /// Starts the scene with the trial builder's rows drawn from a fixed seed, so that each run
    /// meets the same rows.
    /// </summary>
    private void StartD2(string set)
    {
        Start("d2", set);
        // First throws when no object in the hierarchy holds a D2TrialBuilder, so the scene has to
        // be started before this lookup.
        D2TrialBuilder builder = EngineLoop.Hierarchy.Select(o => o.GetComponent<D2TrialBuilder>()).First(b => b != null);
        // The field is reached by its name through reflection: if the builder has no private field
        // called random, GetField returns null and SetValue throws NullReferenceException. Seed 7
        // fixes the rows that every test below meets.
        typeof(D2TrialBuilder).GetField("random", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(builder, new Random(7));
    }

    /// <summary>
    /// One entry per glyph in screen order, true where the bracketed word ends in Target, and index
    /// i is tapped as Glyph i+1; a dump with Glyph [aTarget] then Glyph [b] gives [true, false].
    /// </summary>
    private static List<bool> Targets(string screen) =>
        Regex.Matches(screen, @"Glyph \[(\w+)\]").Select(m => m.Groups[1].Value.EndsWith("Target")).ToList();

    /// <summary>
    /// Gives the empty string when no PracticeMessage is on the screen, because a failed match has
    /// empty groups.
    /// </summary>
    private static string Message(string screen) => Regex.Match(screen, "PracticeMessage \"([^\"]*)\"").Groups[1].Value;

    /// <summary>
    /// Skips the log's first line and splits each remaining line on '|' into its fields.
    /// </summary>
    private string[][] Log(string name) => LogLines(name)
        .Skip(1).Select(l => l.Split('|')).ToArray();

    /// <summary>
    /// Taps the row's targets in order from the given one and presses Next.
    /// </summary>
    private string FinishRow(List<bool> row, int from = 0)
    {
        // Only targets are tapped, so distractors stay unmarked, and glyph numbers in commands
        // count from 1.
        for (int i = from; i < row.Count; i++)
        {
            if (row[i])
            {
                Run($"tap Glyph {i + 1}");
            }
        }
        // The 1.1 second wait lets the next row or screen appear, and the returned dump shows the
        // screen after that wait.
        return Run("click Next", "wait 1.1");
    }

    /// <summary>
    /// Plays to the done screen, handing each practice and assessment row to its handler, and
    /// returns what was shown on the way.
    /// </summary>
    private List<string> PlayThrough(Action<List<bool>> practiceRow, Action<List<bool>> assessmentRow)
    {
        var shown = new List<string>();
        bool practice = false;
        // The cap of 2000 steps turns a task that never reaches its done screen into an exception
        // rather than an endless loop.
        for (int step = 0; step < 2000; step++)
        {
            string screen = Run("show");
            string title = Regex.Match(screen, "Title \"([^\"]*)\"").Groups[1].Value;
            // The Continue label marks the done screen and is checked before anything else on the
            // screen.
            if (screen.Contains("Label \"Continue\""))
            {
                shown.Add("done");
                return shown;
            }
            if (screen.Contains("InstructionButton"))
            {
                // Rows after an instruction screen are practice rows, and the remedial wording
                // tells a repeated practice apart from the first one.
                shown.Add((screen.Contains("Let's practice that once more.") ? "remedial " : "instructions ") + title);
                practice = true;
                Run("click InstructionButton");
            }
            else if (screen.Contains("Play (button)"))
            {
                // A Play button starts an assessment section, so the rows after it go to the
                // assessment handler.
                shown.Add("play " + title);
                practice = false;
                Run("click Play");
            }
            else if (Targets(screen).Count > 0)
            {
                (practice ? practiceRow : assessmentRow)(Targets(screen));
            }
            else if (screen.Contains("[smiley face]") || screen.Contains("[sad face]"))
            {
                // The wait of 2.1 seconds gets past the face screen.
                shown.Add(screen.Contains("[smiley face]") ? "smiley" : "sad");
                Run("wait 2.1");
            }
            else
            {
                // Anything else is a transition, so half a second passes before the screen is read
                // again.
                Run("wait 0.5");
            }
        }
        throw new InvalidOperationException("The task did not end.");
    }

    [Fact]
    public void EachStimulusSetRunsFromItsExplanationToDoneWithHintsRemedialAndLogs()
    {
        StartD2("animals");
        var messages = new HashSet<string>();
        bool tapperShown = false;
        int practiceRows = 0, assessmentRows = 0, nexts = 0, timeouts = 0;
        List<string> shown = PlayThrough(row =>
        {
            // The dogs' first practice rows go wrong in every way the hints know; later rows are done right.
            int first = row.IndexOf(true), second = row.IndexOf(true, first + 1);
            // Only the first three practice rows make mistakes: Next before any tap, a tap on the
            // glyph after the first target before that target is marked, the first target tapped
            // twice, a tap back on glyph 1, and a tap on a distractor.
            if (++practiceRows <= 3)
            {
                messages.Add(Message(Run("click Next")));
                nexts++;
                if (first + 1 < row.Count)
                {
                    string screen = Run($"tap Glyph {first + 2}");
                    messages.Add(Message(screen));
                    // Records whether any screen after skipping the first target shows a tapper
                    // clone.
                    tapperShown |= screen.Contains("Tapper(Clone) [tapper]");
                }
                Assert.Contains("Feedback [correct]", Run($"tap Glyph {first + 1}"));
                messages.Add(Message(Run($"tap Glyph {first + 1}")));
                if (first > 0)
                {
                    messages.Add(Message(Run("tap Glyph 1")));
                }
                // Glyph first+2 is index first+1, which lies before the second target and so is a
                // distractor, and tapping it must show a checkmark.
                if (second > first + 1)
                {
                    string screen = Run($"tap Glyph {first + 2}");
                    messages.Add(Message(screen));
                    Assert.Contains("Checkmark [checkmark]", screen);
                }
            }
            // Taps every target from the first one on, whether already marked or not, then presses
            // Next; practice rows past the third are done right only this way.
            FinishRow(row, first);
            nexts++;
        }, row =>
        {
            // Every fourth assessment row is left untouched for 21 seconds, so it times out
            // instead of being finished.
            if (++assessmentRows % 4 == 0)
            {
                Run("wait 21");
                timeouts++;
            }
            else
            {
                FinishRow(row);
                nexts++;
            }
        });

        // The dogs' faulty practice earns a sad face and a remedial practice, and each later
        // section passes the first time.
        Assert.Equal(new[]
        {
            "play Find The Animals", "instructions Dogs", "sad", "remedial Dogs", "smiley", "play Dogs", "smiley",
            "instructions Monkeys", "smiley", "play Monkeys", "smiley",
            "instructions Dogs And Monkeys", "smiley", "play Dogs And Monkeys", "smiley", "done"
        }, shown);
        Assert.Contains("Select all of your dogs before you continue!", messages);
        Assert.Contains("You missed a dog. Tap the dogs in order, from left to right.", messages);
        Assert.Contains("Your selections are permanent. You cannot change your mind.", messages);
        Assert.Contains("You cannot go back.", messages);
        Assert.Contains("That is not the right dog. Only tap the dogs that look like the example.", messages);
        Assert.True(tapperShown);

        // Action lines have nine fields: field 0 is the section, field 1 a code, field 2 the row,
        // field 6 the event and field 7 true for a mark on a target. Each Next and each timeout
        // the test caused must appear exactly once.
        string[][] actions = Log("D2Action").Where(a => a.Length == 9).ToArray();
        Assert.Equal(nexts, actions.Count(a => a[6] == "NEXT" && a[1] == "8"));
        Assert.Equal(timeouts, actions.Count(a => a[6] == "TIMEOUT" && a[1] == "9"));
        string[][] rows = Log("D2Trial").Where(r => r[0] != "start" && r[0] != "end").ToArray();
        Assert.NotEmpty(rows);
        foreach (string[] row in rows)
        {
            Assert.Equal("Mixed Assessment", row[0]);
            // Marks are the action lines with code 1 for this section and row; field 3 counts
            // those on targets, field 5 those on distractors, and fields 3 to 6 must sum to the
            // twelve glyphs of a row.
            string[][] marks = actions.Where(a => a[0] == row[0] && a[2] == row[1] && a[1] == "1").ToArray();
            Assert.Equal(marks.Count(a => a[7] == "true").ToString(), row[3]);
            Assert.Equal(marks.Count(a => a[7] == "false").ToString(), row[5]);
            Assert.Equal(12, row.Skip(3).Take(4).Sum(int.Parse));
        }

        // The single-type sets go straight through with perfect rows, so each shows one practice
        // and one assessment.
        foreach ((string set, string explanation, string type) in new[] { ("monkeys", "Find The Animals", "Monkeys"), ("letters", "Find The Letters", "Letters") })
        {
            StartD2(set);
            shown = PlayThrough(row => FinishRow(row), row => FinishRow(row));
            Assert.Equal(new[] { "play " + explanation, "instructions " + type, "smiley", "play " + type, "smiley", "done" }, shown);
        }
    }

    [Fact]
    public void OneImperfectPracticeRowStillEarnsTheSmiley()
    {
        StartD2("monkeys");
        // Next is clicked before the first practice row has any tap, which makes that row
        // imperfect; all three rows are then finished correctly.
        Run("click Play", "wait 3.2", "click InstructionButton", "click Next");
        for (int row = 0; row < 3; row++)
        {
            // FinishRow returns the screen after Next, so no sad face may follow any of the three
            // rows.
            Assert.DoesNotContain("[sad face]", FinishRow(Targets(Run("show"))));
        }
        Assert.Contains("[smiley face]", Run("show"));
    }

    [Fact]
    public void ConfirmCoordinateGoesBackOnlyToThePreviousGlyphAndOnlyFromAnUnmarkedOne()
    {
        var holder = new GameObject("D2");
        holder.SetActive(false);
        D2Engine engine = holder.AddComponent<D2Engine>();
        Assert.True(engine.ConfirmCoordinate(0, 3, true));
        Assert.True(engine.ConfirmCoordinate(0, 5, true));
        // From a marked glyph 5 the call for 4 is refused; after the call for 5 with false, a step
        // back to 2 is still refused while 4 and then 6 are accepted.
        Assert.False(engine.ConfirmCoordinate(0, 4, false));
        Assert.True(engine.ConfirmCoordinate(0, 5, false));
        Assert.False(engine.ConfirmCoordinate(0, 2, true));
        Assert.True(engine.ConfirmCoordinate(0, 4, true));
        Assert.True(engine.ConfirmCoordinate(0, 6, true));
    }

    /// <summary>
    /// The monkeys-only run's monkey assessment is its main one, so its rows are scored.
    /// </summary>
    private List<bool> ToMainAssessment()
    {
        StartD2("monkeys");
        // The 3.2 second wait passes the explanation before the instruction button is clicked, and
        // the three practice rows are then done right.
        Run("click Play", "wait 3.2", "click InstructionButton");
        for (int row = 0; row < 3; row++)
        {
            FinishRow(Targets(Run("show")));
        }
        // Waits past the smiley, starts the assessment and returns the targets of its first scored
        // row.
        return Targets(Run("wait 2.1", "click Play"));
    }

    [Fact]
    public void ARowIsScoredIntoHitsMissesFalseAlarmsAndCorrectRejections()
    {
        List<bool> row = ToMainAssessment();
        // Taps the first distractor, then only the targets between it and the last target. With
        // targets at 0, 2, 5 and 9 and the distractor at 1, glyphs 3 and 6 are tapped, giving 2
        // hits, 2 misses, 1 false alarm and 12 - 4 - 1 = 7 correct rejections.
        int lastTarget = row.LastIndexOf(true), distractor = row.IndexOf(false);
        Run($"tap Glyph {distractor + 1}");
        for (int i = distractor + 1; i < lastTarget; i++)
        {
            if (row[i])
            {
                Run($"tap Glyph {i + 1}");
            }
        }
        Run("click Next", "wait 1.1");
        // The second row is finished correctly, so its misses and false alarms are zero and its
        // field 7 is true.
        FinishRow(Targets(Run("show")));

        string[][] rows = Log("D2Trial").Where(r => r[0] == "Monkey Assessment").ToArray();
        int targetsMarked = row.Skip(distractor + 1).Take(lastTarget - distractor - 1).Count(t => t);
        int targets = row.Count(t => t);
        Assert.Equal(new[] { targetsMarked, targets - targetsMarked, 1, 12 - targets - 1 }, rows[0].Skip(3).Take(4).Select(int.Parse));
        Assert.Equal("false", rows[0][7]);
        Assert.Equal(("0", "0", "true"), (rows[1][4], rows[1][5], rows[1][7]));
    }

    [Fact]
    public void NoNewRowStartsWithOneSecondOrLessLeftOnTheAssessment()
    {
        ToMainAssessment();
        // After 118.3 seconds the first row is still on screen. Once Next is pressed, no new row
        // and no smiley appear within 1.2 seconds, and the smiley follows within six more.
        Assert.NotEmpty(Targets(Run("wait 118.3")));
        string screen = Run("click Next", "wait 1.2");
        Assert.Empty(Targets(screen));
        Assert.DoesNotContain("[smiley face]", screen);
        Assert.Contains("[smiley face]", Run("wait 6"));
    }
}
