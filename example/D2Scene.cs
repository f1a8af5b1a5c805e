using System;
using System.Linq;
using BGC.Scripting;
using Stimuli;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The D2 task: the canvas with its raycaster, the engine's panel with the assessment panel under
/// it, every serialized reference wired, the prefabs, placeholder sprites named after their
/// stimuli, and BeginTask called as the battery does. Option: "animals" (the default), "monkeys"
/// or "letters".
/// </summary>
public class D2Scene : Scene
{
    public D2Scene(string[] options)
    {
        GameObject canvas = CanvasNode();
        // Puts the canvas at the centre of the screen. A 1920x1080 screen gives (960, 540). The
        // integer division drops the half pixel of an odd size.
        canvas.transform.position = new Vector3(Screen.width / 2, Screen.height / 2);
        GameObject panel = Node("D2Panel", canvas.transform);
        var engine = panel.AddComponent<D2Engine>();
        var stimulusSet = panel.AddComponent<D2StimulusSet>();
        // Makes one placeholder sprite for each D2Stim name, in the order of the enum's values, so
        // every sprite is named after its stimulus.
        Wire(stimulusSet, ("sprites", Enum.GetNames(typeof(D2StimulusSet.D2Stim)).Select(n => new Sprite(n)).ToArray()));

        GameObject stats = Node("StatsPanel", panel.transform);
        // Stays hidden until the engine's ShowInstructions turns it on.
        stats.SetActive(false);
        GameObject assessment = Node("AssessmentPanel", panel.transform);
        assessment.AddComponent<HorizontalLayoutGroup>().spacing = 10;
        GameObject message = Node("PracticeMessage", panel.transform);
        message.AddComponent<Text>();
        // Sits 300 units above the centre of the panel.
        message.transform.localPosition = new Vector3(0, 300);
        // Starts hidden, like the other panels the engine switches on itself.
        message.SetActive(false);
        GameObject gameModes = Node("GameModePanel", panel.transform);
        GameObject overlay = Node("Overlay", canvas.transform);
        GameObject tutorial = Node("TutorialTap", canvas.transform);
        tutorial.AddComponent<Image>().sprite = new Sprite("tapping hand");
        tutorial.SetActive(false);
        Button menu = LabelledButton("Menu", canvas.transform, "", true);
        menu.gameObject.AddComponent<QuitAssessmentButton>();
        GameObject faces = Node("Faces", canvas.transform);
        faces.SetActive(false);

        // The Next button waits outside the canvas until a row takes it in.
        Button next = LabelledButton("Next", null, "Next");
        // It is active but has no parent. Host.Screen lists only objects under a canvas, so the
        // button is not printed until StartRow moves it under the assessment panel.
        next.gameObject.SetActive(true);

        // The templates have no canvas above them, so the screen never shows them, only their
        // clones placed under the canvas.
        GameObject prefabs = Node("Prefabs");
        GameObject glyph = Node("Glyph", prefabs.transform);
        glyph.tag = "CancellationButton";
        glyph.AddComponent<Image>();
        // Each marker starts inactive, and the feedback marker has no sprite until the glyph sets
        // one.
        Wire(glyph.AddComponent<D2Button>(),
            ("checkmark", Marker("Checkmark", glyph.transform, "checkmark").gameObject),
            ("feedback", Marker("Feedback", glyph.transform, null)),
            ("highlight", Marker("Highlight", glyph.transform, "highlight").gameObject),
            ("correctSprite", new Sprite("correct")), ("errorSprite", new Sprite("error")), ("targetSprite", new Sprite("next target")));
        GameObject tapper = Node("Tapper", prefabs.transform);
        tapper.AddComponent<Image>().sprite = new Sprite("tapper");

        Wire(engine,
            ("stimulusSet", stimulusSet),
            ("trialBuilder", panel.AddComponent<D2TrialBuilder>()),
            ("canvas", canvas.GetComponent<Canvas>()),
            ("assessmentPanel", assessment),
            ("overlayPanel", overlay),
            ("gameModePanel", gameModes),
            ("dropdown", Node("GameMode", gameModes.transform).AddComponent<TMP_Dropdown>()),
            ("statsPanel", stats),
            ("practiceMessage", message),
            ("statsTitleField", Node("Title", stats.transform).AddComponent<Text>()),
            ("statsTextArea", Node("TextArea", stats.transform)),
            ("textFont", new Font("default font")),
            ("nextButton", next),
            ("playButton", LabelledButton("Play", stats.transform, "Play")),
            ("menuButton", menu),
            ("tutorialTapAnim", tutorial.AddComponent<TutorialAnimationController>()),
            ("dogTutorial", new AnimationClip("dog tutorial", 3f)),
            ("monkeyTutorial", new AnimationClip("monkey tutorial", 3f)),
            ("mixedTutorial", new AnimationClip("mixed tutorial", 3f)),
            ("letterTutorial", new AnimationClip("letter tutorial", 3f)),
            ("blankIcon", Marker("Blank", faces.transform, "blank")),
            ("smileyFace", Marker("Smiley", faces.transform, "smiley face")),
            ("sadFace", Marker("Sad", faces.transform, "sad face")),
            ("clickableInstructionButton", LabelledButton("InstructionButton", prefabs.transform, "Start")),
            ("cancellationButton", glyph.GetComponent<D2Button>()),
            ("floatingScreenTapper", tapper));
        // Each timer gets its own node under the canvas, named after the field it is wired to.
        foreach (string timer in new[] { "screenBlankTimer", "sequentialRevealTimer", "sequentialRevealCheckmarkTimer", "endBufferTimer", "shortTimer", "longTimer" })
        {
            Wire(engine, (timer, Node(timer, canvas.transform).AddComponent<AssessmentTimer>()));
        }

        canvas.SetActive(true);
        // "letters" wins when both options are given. Anything else, including no option, gives
        // the animals set.
        StimSet set = options.Contains("letters") ? StimSet.Letters : options.Contains("monkeys") ? StimSet.MonkeysOnly : StimSet.Animals;
        engine.BeginTask(new CancellationTaskStageInfo { StimSet = set }, new GlobalRuntimeContext());
    }

    /// <summary>
    /// Makes an inactive image under the parent. A null sprite leaves the image blank, and Host
    /// does not print an image without a sprite.
    /// </summary>
    private static Image Marker(string name, Transform parent, string sprite)
    {
        GameObject marker = Node(name, parent);
        marker.SetActive(false);
        Image image = marker.AddComponent<Image>();
        image.sprite = sprite == null ? null : new Sprite(sprite);
        return image;
    }
}
