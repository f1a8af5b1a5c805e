using System;
using System.Collections.Generic;
using System.Linq;
using ProblemType = RuleSwitchEngine.ProblemType;
using StimColor = RuleSwitchEngine.StimColor;
using StimShape = RuleSwitchEngine.StimShape;

/// <summary>
/// Builds the rule switch trial sets: every (shape, colour) stimulus a number of rounds, shuffled.
/// </summary>
public static class RuleSwitchSetMaker
{
    private static readonly Random random = new Random();

    /// <summary>
    /// One round of each stimulus for a single rule, two for both rules.
    /// </summary>
    public static List<(ProblemType, StimShape, StimColor)> ConstructPracticeSet(bool colorPractice, bool shapePractice) =>
        ConstructSet(colorPractice, shapePractice, colorPractice && shapePractice ? 2 : 1, colorPractice);

    /// <summary>
    /// Each stimulus comes once a round. With both rules, a stimulus takes the two rules in turn over
    /// the rounds, so they share the set evenly; the first trial has the colour rule when
    /// startBasedOnColor is set, the shape rule otherwise.
    /// </summary>
    public static List<(ProblemType, StimShape, StimColor)> ConstructSet(bool colorPractice, bool shapePractice, int rounds, bool startBasedOnColor)
    {
        var set = new List<(ProblemType, StimShape, StimColor)>();
        for (int round = 0; round < rounds; round++)
        {
            for (int stimulus = 0; stimulus < (int)StimShape.MAX * (int)StimColor.MAX; stimulus++)
            {
                ProblemType rule = !shapePractice ? ProblemType.Color
                    : !colorPractice ? ProblemType.Shape
                    : (ProblemType)((round + stimulus) % 2);
                set.Add((rule, (StimShape)(stimulus / (int)StimColor.MAX), (StimColor)(stimulus % (int)StimColor.MAX)));
            }
        }
        set = set.OrderBy(_ => random.Next()).ToList();

        ProblemType firstRule = startBasedOnColor ? ProblemType.Color : ProblemType.Shape;
        int first = set.FindIndex(trial => trial.Item1 == firstRule);
        if (first > 0)
        {
            (set[0], set[first]) = (set[first], set[0]);
        }
        return set;
    }
}
