using System;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The letter-number span engine and its stats panel. Options: "short" runs the engine in the
/// short mode, "shuffle" with a shuffled test. "instructions &lt;stage&gt; [remedial]" and "stats &lt;hits&gt;
/// &lt;misses&gt; &lt;no responses&gt;" call the panel's Display methods, as the engine's trials would.
/// </summary>
public class LetterNumberScene : Scene
{
    private readonly LetterNumberSpanStats panel;

    public LetterNumberScene(string[] options)
    {
        GameObject canvas = CanvasNode();
        var engine = Node("LetterNumberSpanEngine", canvas.transform).AddComponent<LetterNumberSpanEngine>();
        GameObject stats = Node("StatsPanel", canvas.transform);
        panel = stats.AddComponent<LetterNumberSpanStats>();
        Wire(engine, ("stats", panel),
            ("mode", options.Contains("short") ? AssessmentFullnessMode.Mode.Short : AssessmentFullnessMode.Mode.Full),
            ("shuffleTest", options.Contains("shuffle")));
        Wire(panel, ("engine", engine),
            ("statsTitleField", Node("Title", stats.transform).AddComponent<Text>()),
            ("statsTextField", Node("Text", stats.transform).AddComponent<Text>()),
            ("playButton", LabelledButton("Play", canvas.transform)),
            ("menuButton", LabelledButton("Menu", canvas.transform)));
        canvas.SetActive(true);
    }


    public override bool Handle(string[] words, StringBuilder output)
    {
        switch (words[0])
        {
            case "instructions":
                panel.DisplayInstructions(Enum.Parse<LetterNumberSpanEngine.Stage>(words[1], true), words.Contains("remedial"));
                return true;
            case "stats":
                panel.DisplayStats(int.Parse(words[1]), int.Parse(words[2]), int.Parse(words[3]));
                return true;
            default:
                return false;
        }
    }
}
