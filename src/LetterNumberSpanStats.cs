/*
 * Drives the panel shown between stages of the letter–number span task. It fills a title, a body
 * text and the button labels from a configuration object, shows itself, and then hands control
 * back to the engine or the battery. ApplyConfiguration must run before either display method,
 * because both read the configuration field, which stays null until then. The Play button hides
 * the panel and calls the engine's Play, while the Menu button advances the battery stage. All
 * wording comes from ConfigurationOptions, whose class attributes carry the default strings.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using BGC.Parameters;
using Stimuli;

/// <summary>
/// A class for displaying simple instructions to the subject to guide them through the task.
/// </summary>
public class LetterNumberSpanStats : MonoBehaviour
{
    /// <summary>
    /// The engine supplies the current mode and the shuffle flag read during the assessment stage,
    /// and it receives a Play call whenever the subject presses Play.
    /// </summary>
    [Header("Engine References")]
    [SerializeField] protected LetterNumberSpanEngine engine;
    [Header("UI Elements")]
    [SerializeField] protected Text statsTitleField;
    /// <summary>
    /// Body text; DisplayStats writes the hit, miss and no-response counts into it through
    /// placeholders.
    /// </summary>
    [SerializeField] protected Text statsTextField;
    [Header("Buttons")]
    [SerializeField] protected Button playButton;
    /// <summary>
    /// Hidden by the end of DisplayInstructions and shown by DisplayStats, so the subject can leave
    /// the task only from the finish screen, where pressing it advances the battery.
    /// </summary>
    [SerializeField] protected Button menuButton;

    /// <summary>
    /// Read from the engine on every access rather than stored, so it reflects whatever mode the
    /// engine holds at that moment.
    /// </summary>
    private AssessmentFullnessMode.Mode currentMode
    {
        get
        {
            return engine.GetMode();
        }
    }

    /// <summary>
    /// Null until ApplyConfiguration runs; the display methods dereference it without a check, so
    /// calling them earlier throws.
    /// </summary>
    private ConfigurationOptions configuration;

    /// <summary>
    /// Hook up the Play and Menu button listeners.
    /// </summary>
    void Awake()
    {
        // Listeners are added once per component lifetime, so each press triggers exactly one Play
        // or Menu call.
        playButton.onClick.AddListener(Play);
        menuButton.onClick.AddListener(Menu);
    }

    /// <summary>
    /// Exposes the loaded options object to other components, with no setter for replacing it.
    /// </summary>
    public ConfigurationOptions Configuration => configuration;

    /// <summary>
    /// Displays instructions related to the stage of the task.
    /// </summary>
    /// <param name="stage">The stage.</param>
    /// <param name="remedial">Whether the remedial practice text is prepended.</param>
    public void DisplayInstructions(LetterNumberSpanEngine.Stage stage, bool remedial)
    {
        // Each known stage sets the title, the body and the Play label. An unrecognized stage only
        // logs an error: the previous texts stay, but the panel is still shown below.
        switch (stage)
        {
            case LetterNumberSpanEngine.Stage.TaskIntroduction:
                statsTitleField.text = configuration.IntroTitleField;
                statsTextField.text = configuration.IntroTextField;
                // The label is a Text on a child of the button and is looked up again on every
                // call.
                playButton.GetComponentInChildren<Text>().text = configuration.IntroPlayButtonText;
                break;
            case LetterNumberSpanEngine.Stage.Practice:
                statsTitleField.text = configuration.PracticeTitleField;
                // Starts empty, so a non-remedial practice shows the practice text alone.
                var remedialText = "";
                if(remedial)
                {
                    remedialText = configuration.PracticeRemedialTextField;
                }
                // With the default strings, a remedial run reads the retry sentence, then a blank
                // line (from its trailing two newlines), then the practice example.
                statsTextField.text = remedialText + configuration.PracticeTextField;
                playButton.GetComponentInChildren<Text>().text = configuration.PracticePlayButtonText;
                break;
            case LetterNumberSpanEngine.Stage.Calibration:
                statsTitleField.text = configuration.CalibrationTitleField;
                statsTextField.text = configuration.CalibrationTextField;
                playButton.GetComponentInChildren<Text>().text = configuration.CalibrationPlayButtonText;
                break;
            case LetterNumberSpanEngine.Stage.Assessment:
                statsTitleField.text = configuration.AssessmentTitleField;
                // The shuffle flag selects the wording that warns each trial will have a random
                // number of characters.
                if(engine.ShuffleTest)
                {
                    statsTextField.text = configuration.AssessmentShuffleTextField;
                }
                else
                {
                    statsTextField.text = configuration.AssessmentTextField;
                }
                playButton.GetComponentInChildren<Text>().text = configuration.AssessmentPlayButtonText;
                break;
            default:
                Debug.LogError("Unrecognized Stage: " + stage);
                break;
        }

        // The panel is activated only after its texts are set, so it appears with the new stage's
        // wording.
        gameObject.SetActive(true);
        // GetComponentInChildren skips inactive objects by default. The menu button is therefore
        // activated just long enough to find and relabel its Text, then hidden again for the
        // instruction stages.
        menuButton.gameObject.SetActive(true);
        menuButton.GetComponentInChildren<Text>().text = configuration.QuitButtonText;
        menuButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Display stats at the end of the engine.
    /// </summary>
    public void DisplayStats(int hits, int misses, int noResponses)
    {
        // Example: with the default finish text and hits=5, misses=2, noResponses=1, the body
        // becomes "Hits: 5", a blank line, "Misses: 2", then "No Response: 1". A placeholder
        // missing from a custom text simply leaves that count out.
        statsTitleField.text = configuration.FinishTitleField;
        statsTextField.text = configuration.FinishTextField
            .Replace("{H}", hits.ToString())
            .Replace("{M}", misses.ToString())
            .Replace("{N}", noResponses.ToString());
        gameObject.SetActive(true);
        // Both buttons are activated before relabeling, so the child Text lookups below find
        // active components.
        playButton.gameObject.SetActive(true);
        menuButton.gameObject.SetActive(true);
        menuButton.GetComponentInChildren<Text>().text = configuration.FinishQuitButtonText;
        playButton.GetComponentInChildren<Text>().text = configuration.FinishPlayButtonText;
    }

    /// <summary>
    /// This function should be used to pass information to the engine to trigger a change in state.
    /// Call it when your stage is done (i.e. intro is done, practice is done, or test is done).
    /// </summary>
    protected void Play()
    {
        // The panel is hidden before the engine is called. If engine.Play shows this panel again
        // right away, a SetActive(false) placed afterwards would hide it.
        gameObject.SetActive(false);
        engine.Play();
    }

    protected void Menu()
    {
        // Advances the battery whatever stage the task is in; this class does no local cleanup
        // first.
        BatteryManager.AdvanceBatteryStage();
    }

    /// <summary>
    /// Populate the strings used in TaskStats.
    /// </summary>
    public void ApplyConfiguration()
    {
        // Fetches this stage's options object from the battery manager and replaces any previously
        // loaded one.
        configuration = BatteryManager.GetConfiguration<ConfigurationOptions>();
    }

    /// <summary>
    /// Each class attribute declares a key, a label and a default text, and the same key string
    /// reappears on the property of that name through DisplayInputField.
    /// </summary>
    [PropertyChoiceTitle("Letter Number Options", "LetterNumberOptions")]
    [StringFieldDisplay("IntroTitleField", "Intro Title Field", "Letters And Numbers")]
    [MultiLineStringFieldDisplay("IntroTextField", "Intro Text Field", @"Remember and sort letters and numbers.

A sequence of mixed numbers and letters will be shown.

First, enter the numbers in order, starting with the lowest number, then tap <b><i>Done</i></b> or <b><i>Return</i></b>.

Second, enter the letters in alphabetical order, then tap <b><i>Done</i></b> or <b><i>Return</i></b>.")]
    [StringFieldDisplay("IntroPlayButtonText", "Intro Play Button Text", "Next")]
    [StringFieldDisplay("PracticeTitleField", "Practice Title Field", "Letters And Numbers")]
    [MultiLineStringFieldDisplay("PracticeTextField", "Practice Text Field", @"Example: ""9P3C"".

Enter the numbers in order: ""39""
Enter the letters in order: ""CP""

Proceed carefully, <i>you can only delete the last character you entered</i>.")]
    [MultiLineStringFieldDisplay("PracticeRemedialTextField", "Practice Remedial Text Field", "It looks like there were a couple errors.  Go ahead and try it again.\n\n")]
    [StringFieldDisplay("PracticePlayButtonText", "Practice Play Button Text", "Practice")]
    [StringFieldDisplay("CalibrationTitleField", "Calibration Title Field", "Letters And Numbers")]
    [MultiLineStringFieldDisplay("CalibrationTextField", "Calibration Text Field", @"Well done!  That is the end of the practice.

The next phase will test your limits on this task.  The trials will look just like the practice you just completed.

As before, tap <b><i>Done</i></b> or <b><i>Return</i></b> when you are finished entering the numbers and letters in order.")]
    [StringFieldDisplay("CalibrationPlayButtonText", "Calibration Play Button Text", "Start")]
    [StringFieldDisplay("AssessmentTitleField", "Assessment Title Field", "Letters And Numbers")]
    [MultiLineStringFieldDisplay("AssessmentTextField", "Assessment Text Field", @"Now begins the final phase.

The trials will look just like the ones you just completed.

Try your best to sort the letters and numbers!")]
    [MultiLineStringFieldDisplay("AssessmentShuffleTextField", "Assessment Shuffle Text Field", @"Now begins the final phase.

The trials will look just like the ones you just completed, but each trial will have a random number of characters.")]
    [StringFieldDisplay("AssessmentPlayButtonText", "Assessment Play Button Text", "Start")]
    [StringFieldDisplay("QuitButtonText", "Quit Button Text", "Quit")]
    [StringFieldDisplay("FinishTitleField", "Finish Title Field", "Congratulations!")]
    [MultiLineStringFieldDisplay("FinishTextField", "Finish Text Field", "Hits: {H}\n\nMisses: {M}\nNo Response: {N}")]
    [StringFieldDisplay("FinishPlayButtonText", "Finish Play Button Text", "Replay Full")]
    [StringFieldDisplay("FinishQuitButtonText", "Finish Quit Button Text", "Continue")]
    public class ConfigurationOptions : CommonPropertyGroup, IBatteryStageConfiguration
    {

        // Fixed name of this stage within the battery's configuration.
        public string BatteryStageName => "Letter Number";

        [DisplayInputField("IntroTitleField")]
        public string IntroTitleField { get; set; }

        [DisplayInputField("IntroTextField")]
        public string IntroTextField { get; set; }

        [DisplayInputField("IntroPlayButtonText")]
        public string IntroPlayButtonText { get; set; }

        [DisplayInputField("PracticeTitleField")]
        public string PracticeTitleField { get; set; }

        [DisplayInputField("PracticeTextField")]
        public string PracticeTextField { get; set; }

        [DisplayInputField("PracticeRemedialTextField")]
        public string PracticeRemedialTextField { get; set; }

        [DisplayInputField("PracticePlayButtonText")]
        public string PracticePlayButtonText { get; set; }

        [DisplayInputField("CalibrationTitleField")]
        public string CalibrationTitleField { get; set; }

        [DisplayInputField("CalibrationTextField")]
        public string CalibrationTextField { get; set; }

        [DisplayInputField("CalibrationPlayButtonText")]
        public string CalibrationPlayButtonText { get; set; }

        [DisplayInputField("AssessmentTitleField")]
        public string AssessmentTitleField { get; set; }

        [DisplayInputField("AssessmentTextField")]
        public string AssessmentTextField { get; set; }


        [DisplayInputField("AssessmentShuffleTextField")]
        public string AssessmentShuffleTextField { get; set; }


        [DisplayInputField("AssessmentPlayButtonText")]
        public string AssessmentPlayButtonText { get; set; }

        [DisplayInputField("QuitButtonText")]
        public string QuitButtonText { get; set; }

        [DisplayInputField("FinishTitleField")]
        public string FinishTitleField { get; set; }

        // Read by DisplayStats, which replaces {H}, {M} and {N} with the counts; the match is
        // exact and case-sensitive.
        [DisplayInputField("FinishTextField")]
        public string FinishTextField { get; set; }

        [DisplayInputField("FinishPlayButtonText")]
        public string FinishPlayButtonText { get; set; }

        [DisplayInputField("FinishQuitButtonText")]
        public string FinishQuitButtonText { get; set; }
    }
}
