using System.Linq;
using BGC.Scripting;
using Stimuli;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The rule switch task's panels, texts and buttons, BeginTask called as the battery does. Options:
/// "catsanddogs" for the cats and dogs stimuli, "shapesfirst" to start the assessment with the
/// shape block.
/// </summary>
public class RuleSwitchScene : Scene
{
    public RuleSwitchScene(string[] options)
    {
        GameObject canvas = CanvasNode();
        var engine = Node("RuleSwitchEngine", canvas.transform).AddComponent<RuleSwitchEngine>();

        GameObject instructions = Node("InstructionsPanel", canvas.transform);
        GameObject task = Node("TaskPanel", canvas.transform);
        GameObject feedback = Node("FeedbackPanel", canvas.transform);
        GameObject done = Node("DonePanel", canvas.transform);
        Node("DoneText", done.transform).AddComponent<TMP_Text>().text = "All done!";
        // Of the four panels, only the instructions panel starts visible.
        foreach (GameObject panel in new[] { task, feedback, done })
        {
            panel.SetActive(false);
        }
        Button play = LabelledButton("Play", canvas.transform);
        Button menu = LabelledButton("Menu", canvas.transform, "", true);
        menu.gameObject.AddComponent<QuitAssessmentButton>();

        Wire(engine,
            ("stim", Node("Stimulus", task.transform).AddComponent<Image>()),
            ("typeIndicator", Node("Rule", task.transform).AddComponent<TMP_Text>()),
            ("optionsPanel", Node("OptionsPanel", canvas.transform)),
            ("instructionsPanel", instructions),
            ("taskPanel", task),
            ("feedbackPanel", feedback),
            ("donePanel", done),
            ("title", Node("Title", canvas.transform).AddComponent<TMP_Text>()),
            ("instructionsText", Node("Instructions", instructions.transform).AddComponent<TMP_Text>()),
            ("playButton", play),
            ("menuButton", menu),
            ("leftButton", LabelledButton("Left", task.transform)),
            ("rightButton", LabelledButton("Right", task.transform)),
            ("feedbackImage", Node("Feedback", feedback.transform).AddComponent<Image>()));
        // Each field listed gets a placeholder sprite with the field's own name.
        foreach (string sprite in new[] { "redCircle", "blueCircle", "redSquare", "blueSquare", "circleOutline", "squareOutline",
            "catSprite", "dogSprite", "feedbackHappy", "feedbackSad", "buttonsOriginalSprite", "buttonsSquareSprite", "buttonsCircleSprite" })
        {
            Wire(engine, (sprite, new Sprite(sprite)));
        }

        // The two options are independent. Without them the stimuli are shapes and the assessment
        // starts with the colour block.
        engine.BeginTask(new RuleSwitchStageInfo
        {
            StimType = options.Contains("catsanddogs") ? RuleSwitchEngine.StimType.CatsAndDogs : RuleSwitchEngine.StimType.Shapes,
            FirstAssessment = options.Contains("shapesfirst") ? RuleSwitchEngine.FirstAssessment.Shapes : RuleSwitchEngine.FirstAssessment.Colors
        }, new GlobalRuntimeContext());
        // The canvas turns on only after BeginTask. The D2 scene does it the other way round.
        canvas.SetActive(true);
    }
}
