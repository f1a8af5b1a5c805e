/*
 * Runs a rule-switch task as a Unity panel whose flow is driven by a BGC state machine with Entry,
 * Instructions, ITI, PreTask, Task, Feedback and Done states, each built from the Enter, Update
 * and Exit methods below and moved along by the trigger helpers. UI button listeners only raise
 * flags, which the current state's Update method polls and clears each frame. The stage field
 * walks from a greeting through color, shape and mixed practice, with a remedial repeat after too
 * many errors, to a mixed assessment, and the trial list is rebuilt each time the Instructions
 * state is entered. Each trial shows a colored shape and asks for a left or right press under
 * either the color rule or the shape rule. Only assessment responses are tallied and written to
 * the trial log, and the Done state sends summary totals and averages to the log manager.
 * BeginTask supplies the stage settings and opens the trial log that Done later closes.
 */
using BGC.UI.Panels;
using BGC.Utility;
using BGC.Scripting;
using BGC.StateMachine;
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public partial class RuleSwitchEngine : ModePanel
{
    /// <summary>
    /// Triggers named after the states they lead to; each small helper method below fires exactly
    /// one of them.
    /// </summary>
    public enum StateTrigger { Instructions, ITI, PreTask, Task, Feedback, Done }
    /// <summary>
    /// MAX stands for a timed-out trial with no button press, both in the responses list and when
    /// grading.
    /// </summary>
    public enum Direction { Left, Right, MAX }
    /// <summary>
    /// The MAX values of shape and color are passed to LogResponse as the response on a timeout, so
    /// they never match a presented stimulus.
    /// </summary>
    public enum StimShape { Square, Circle, MAX}
    public enum StimColor { Red, Blue, MAX }
    public enum StimType { Shapes, CatsAndDogs, MAX }
    public enum ProblemType { Color, Shape, MAX }
    /// <summary>
    /// Order matters: the greeting advances with currentStage += 1 to reach ColorPractice, and MAX
    /// means every stage is finished and sends the machine to Done.
    /// </summary>
    public enum Stage { Greeting, ColorPractice, ColorRemedial, ShapePractice, ShapeRemedial, MixedPractice, MixedRemedial, MixedAssessment, MAX }
    /// <summary>
    /// Label written with each logged trial; GetCurrentAssessmentBlock returns MAX outside the
    /// MixedAssessment stage.
    /// </summary>
    public enum AssessmentBlock { ColorAssessment, ShapeAssessment, MixedAssessment, MAX }
    public enum FirstAssessment { Shapes, Colors, MAX }

    [SerializeField] private bool stateMachineVerbosity = false;
    /// <summary>
    /// Built and started in Start, then stepped once per frame from Update.
    /// </summary>
    private StateMachine<StateBool, StateTrigger> stateMachine;

    /// <summary>
    /// Shows the current stimulus; during a trial it is hidden by setting its color to clear rather
    /// than by deactivating it.
    /// </summary>
    [SerializeField] private Image stim;
    /// <summary>
    /// Shows which rule applies to the current trial during PreTask and Task.
    /// </summary>
    [SerializeField] private TMP_Text typeIndicator;
    [SerializeField] private Sprite redCircle;
    [SerializeField] private Sprite blueCircle;
    [SerializeField] private Sprite redSquare;
    [SerializeField] private Sprite blueSquare;
    [SerializeField] private Sprite circleOutline;
    [SerializeField] private Sprite squareOutline;
    /// <summary>
    /// Used when the stimulus type is CatsAndDogs: square trials show the cat, all others the dog,
    /// tinted red or blue.
    /// </summary>
    [SerializeField] private Sprite catSprite;
    [SerializeField] private Sprite dogSprite;

    [SerializeField] private TMP_Dropdown stimulusSelectDropdown;
    /// <summary>
    /// Read by HandlePreTaskTimeSliderChange to set preTaskTime and its label.
    /// </summary>
    [SerializeField] private Slider preTaskTimeSlider;
    [SerializeField] private TMP_Text preTaskTimeSliderNumber;
    
    [SerializeField] private GameObject optionsPanel;
    [SerializeField] private GameObject instructionsPanel;
    [SerializeField] private GameObject taskPanel;
    [SerializeField] private GameObject feedbackPanel;
    [SerializeField] private GameObject donePanel;

    [SerializeField] private TMP_Text title;
    [SerializeField] private TMP_Text instructionsText;
    [SerializeField] private Button playButton;
    [SerializeField] private Button menuButton;

    [SerializeField] private Button leftButton;
    [SerializeField] private Image leftShape;
    [SerializeField] private Button rightButton;
    [SerializeField] private Image rightShape;
    /// <summary>
    /// These defaults can be overridden in the Unity inspector; the original color is restored in
    /// InstructionsStateEnter, while the red and blue set in PreTask match the color rule's left
    /// and right answers.
    /// </summary>
    [SerializeField] private Color buttonsOriginalColor = new Color(0.597f, 1.0f, 0.38f);
    [SerializeField] private Color buttonsRedColor = new Color(1.0f, 0.0f, 0.0f);
    [SerializeField] private Color buttonsBlueColor = new Color(0.0f, 0.0f, 1.0f);

    [SerializeField] private Image feedbackImage;
    [SerializeField] private Sprite feedbackHappy;
    [SerializeField] private Sprite feedbackSad;

    [SerializeField] private Sprite buttonsOriginalSprite;
    [SerializeField] private Sprite buttonsSquareSprite;
    [SerializeField] private Sprite buttonsCircleSprite;

    /// <summary>
    /// Each entry is (rule, shape, color) for one trial; replaced or refilled in
    /// InstructionsStateEnter and read through currentTrialIndex.
    /// </summary>
    List<(ProblemType, StimShape, StimColor)> trials = new List<(ProblemType, StimShape, StimColor)>();
    /// <summary>
    /// Stays -1 until the first trial; ITIStateUpdate increments it before each PreTask, so the
    /// first trial uses index 0.
    /// </summary>
    private int currentTrialIndex = -1;
    /// <summary>
    /// Seconds the rule cue is shown before the stimulus appears; set from the stage info or the
    /// slider.
    /// </summary>
    private float preTaskTime = 0.5f;
    /// <summary>
    /// Decides which single-rule block comes first in the assessment and how
    /// GetCurrentAssessmentBlock labels trials by index.
    /// </summary>
    private bool colorFirstAssessment = true;
    /// <summary>
    /// Click flags set by the button listeners and reset to false by the state that consumes them.
    /// </summary>
    private bool playButtonClicked = false;
    private bool leftButtonClicked = false;
    private bool rightButtonClicked = false;
    /// <summary>
    /// Set in FeedbackStateEnter when practice errors exceed the limit; read and cleared in
    /// ITIStateUpdate once the stage's trials run out.
    /// </summary>
    private bool shouldPlayRemedial = false;
    private int practiceErrors = 0;
    /// <summary>
    /// Single-rule practice allows no errors, so one wrong or missed answer leads to remedial;
    /// mixed practice allows one, so the second error triggers it.
    /// </summary>
    private const int permissibleSinglePracticeErrors = 0;
    private const int permissibleMixedPracticeErrors = 1;
    /// <summary>
    /// Passed as the rounds argument to the set builder for the single-rule and the mixed
    /// assessment sets.
    /// </summary>
    private const int ASSESSMENT_SINGLE_ROUNDS_FOR_EACH_STIM = 5;
    private const int ASSESSMENT_MIXED_ROUNDS_FOR_EACH_STIM = 4;
    /// <summary>
    /// Trial index boundaries for labeling: indices 0 to 19 are the first single-rule block, 20 to
    /// 39 the second, and 40 onward the mixed block.
    /// </summary>
    private const int lastTrialInBlock1 = 20; 
    private const int lastTrialInBlock2 = 40;

    //Local vars
    private StimType currentStimType;
    private Stage currentStage;
    /// <summary>
    /// endTime is the Time.time deadline of the current timed state; timeToTurnOffStim is when the
    /// stimulus is hidden within a trial.
    /// </summary>
    private float endTime, timeToTurnOffStim;
    /// <summary>
    /// Gets one entry per finished trial; FeedbackStateEnter grades the last one.
    /// </summary>
    private List<Direction> responses = new List<Direction>();
    /// <summary>
    /// All in seconds: feedback is shown for 1.5, the assessment ITI lasts 0.5, the response window
    /// 15 and the stimulus stays visible for 1.
    /// </summary>
    private const float feedbackTime = 1.5f, itiTime = 0.5f, taskTime = 15f, stimDisplayTime = 1f;
    /// <summary>
    /// Assessment tallies; each response raises one of hit, miss or no response in its rule group,
    /// again in the switch or non-switch group, and in the totals.
    /// </summary>
    private int colorHits, colorMisses, colorNoResponses,
                           shapeHits, shapeMisses, shapeNoResponses,
                           switchHits, switchMisses, switchNoResponses,
                           nonSwitchHits, nonSwitchMisses, nonSwitchNoResponses,
                           totalHits, totalMisses, totalNoResponses;
    /// <summary>
    /// Reaction times of hits only, grouped like the tallies and averaged in DoneStateEnter.
    /// </summary>
    private List<double>   colorHitReactionTimes = new List<double>(),
                           shapeHitReactionTimes = new List<double>(),
                           switchHitReactionTimes = new List<double>(),
                           nonSwitchHitReactionTimes = new List<double>(),
                           allHitReactionTimes = new List<double>();
    /// <summary>
    /// Epoch.Time timestamps: startTime is set on entry and presentationTime when each stimulus
    /// appears; both stay -1 until then.
    /// </summary>
    private double startTime = -1;
    private double presentationTime = -1;

    public Stimuli.RuleSwitchStageInfo baseStageInfo;
    private GlobalRuntimeContext scriptContext;

    //Stimulus nouns
    string stimNounSingular = "shape";
    string stimNounPlural = "shapes";
    string stimVerb = "is pointing to";
    string stimType1 = "squares";
    string stimType2 = "circles";

    //Logging
    public RuleSwitchTrialLog trialLog;

    //State names
    private readonly string entryStateName = "Entry";
    private readonly string instructionsStateName = "Instructions";
    private readonly string itiStateName = "ITI";
    private readonly string preTaskStateName = "PreTask";
    private readonly string taskStateName = "Task";
    private readonly string feedbackStateName = "Feedback";
    private readonly string doneStateName = "Done";

    /// <summary>
    /// Shortcuts into the current trial tuple; valid only while currentTrialIndex points inside
    /// trials.
    /// </summary>
    private ProblemType CurrentProblemType
    {
        get { return trials[currentTrialIndex].Item1; }
    }
    private StimShape CurrentStimShape
    {
        get { return trials[currentTrialIndex].Item2; }
    }
    private StimColor CurrentStimColor
    {
        get { return trials[currentTrialIndex].Item3; }
    }
    /// <summary>
    /// A switch trial uses a different rule from the trial before it, and index 0 is never a
    /// switch; rules Color, Color, Shape give false at index 1 and true at index 2.
    /// </summary>
    private bool TrialIsSwitch
    {
        get {
            return trials.Count > 1 &&
                   currentTrialIndex > 0 &&
                   trials[currentTrialIndex].Item1 != trials[currentTrialIndex-1].Item1;
        }
    }

    /// <summary>
    /// Must run before the task reaches Done, which serializes baseStageInfo and closes trialLog;
    /// parameters are applied before the start entry, which records the serialized stage info.
    /// </summary>
    public void BeginTask(Stimuli.RuleSwitchStageInfo baseStageInfo, GlobalRuntimeContext scriptContext)
    {
        this.baseStageInfo = baseStageInfo;
        this.scriptContext = scriptContext;

        trialLog = new RuleSwitchTrialLog();
        
        SetParameters(baseStageInfo);
                
        trialLog.RuleSwitchTrialStart(baseStageInfo.Serialize());
    }    

    /// <summary>
    /// Hooks each button to its flag setter, then builds and starts the state machine.
    /// </summary>
    void Start()
    {
        playButton.onClick.AddListener(PlayButtonClicked);
        leftButton.onClick.AddListener(LeftButtonClicked);
        rightButton.onClick.AddListener(RightButtonClicked);

        stateMachine = ConstructStateMachine();
        stateMachine.Start();
    }

    /// <summary>
    /// Timers and click flags are checked only when the machine is stepped here, so responses and
    /// timeouts are resolved once per frame.
    /// </summary>
    void Update()
    {
        stateMachine.Update();
    }

    /// <summary>
    /// Copies the slider value into preTaskTime and echoes it in the label beside the slider.
    /// </summary>
    private void HandlePreTaskTimeSliderChange()
    {
        preTaskTime = preTaskTimeSlider.value;
        preTaskTimeSliderNumber.text = preTaskTime.ToString();
    }

    private void PlayButtonClicked()
    {
        playButtonClicked = true;
    }
    private void LeftButtonClicked()
    {
        leftButtonClicked = true;
    }
    private void RightButtonClicked()
    {
        rightButtonClicked = true;
    }

    /// <summary>
    /// Each helper fires one trigger so the machine takes the transition registered for it from the
    /// current state; ConstructStateMachine lists which states accept which triggers.
    /// </summary>
    private void Instructions()
    {
        stateMachine.ActivateTriggerImmediate(StateTrigger.Instructions);
    }
    private void ITI()
    {
        stateMachine.ActivateTriggerImmediate(StateTrigger.ITI);
    }
    private void PreTask()
    {
        stateMachine.ActivateTriggerImmediate(StateTrigger.PreTask);
    }
    private void Task()
    {
        stateMachine.ActivateTriggerImmediate(StateTrigger.Task);
    }
    private void Feedback()
    {
        stateMachine.ActivateTriggerImmediate(StateTrigger.Feedback);
    }
    private void Done()
    {
        stateMachine.ActivateTriggerImmediate(StateTrigger.Done);
    }
    /// <summary>
    /// Color rule: red goes left and blue right. Shape rule: square goes left and circle right.
    /// Anything else, including a timeout passed as Direction.MAX, is wrong; a blue square under
    /// the shape rule is correct only for Left.
    /// </summary>
    private bool CheckAnswer(Direction whichButton, ProblemType problemType, StimShape problemShape, StimColor problemColor)
    {
        if(problemType == ProblemType.Color)
        {            
            //If the color is red and you click left
            if(problemColor == StimColor.Red && whichButton == Direction.Left) { return true; }
            //or if the color is blue and you click right       
            else if(problemColor == StimColor.Blue && whichButton == Direction.Right) { return true; }
        }
        else if(problemType == ProblemType.Shape)
        {
            //If the shape is square and you click left
            if(problemShape == StimShape.Square && whichButton == Direction.Left) { return true; }
            //or if the shape is circle and you click right
            else if(problemShape == StimShape.Circle && whichButton == Direction.Right) { return true; }
        }
        return false;
    }

    /// <summary>
    /// Labels an assessment trial by its index; index 25 with colorFirstAssessment false falls in
    /// the second block and returns ColorAssessment, while index 45 returns MixedAssessment.
    /// </summary>
    private AssessmentBlock GetCurrentAssessmentBlock()
    {
        if(currentStage != Stage.MixedAssessment)
        {
            return AssessmentBlock.MAX;
        }
        else if(currentTrialIndex < lastTrialInBlock1)
        {
            if(colorFirstAssessment) { return AssessmentBlock.ColorAssessment; }
            else { return AssessmentBlock.ShapeAssessment; }
        }
        else if(currentTrialIndex < lastTrialInBlock2)
        {
            if(colorFirstAssessment) { return AssessmentBlock.ShapeAssessment; }
            else { return AssessmentBlock.ColorAssessment; }
        }
        else
        {
            return AssessmentBlock.MixedAssessment;
        }
    }

#region States
    /// <summary>
    /// Records startTime, moves on to Instructions at once and shows the play button.
    /// </summary>
    private void EntryStateEnter()
    {
        //Record the task's start time.
        startTime = BGC.Utility.Epoch.Time;

        Instructions();
        playButton.gameObject.SetActive(true);
    }
    /// <summary>
    /// Also moves to Instructions if Play is pressed while the machine is still in the entry state,
    /// consuming the click.
    /// </summary>
    private void EntryStateUpdate()
    {
        if(playButtonClicked == true)
        {
            Instructions();
            playButtonClicked = false;
        }
    }
    /// <summary>
    /// Hides the options panel when leaving the entry state.
    /// </summary>
    private void EntryStateExit()
    {
        optionsPanel.SetActive(false);
    }
    
    /// <summary>
    /// Runs on every entry into Instructions, including the self-transition after the greeting, so
    /// it resets the error count, trial index, trial list and responses, restores the buttons, and
    /// then fills in the text and trials for currentStage.
    /// </summary>
    private void InstructionsStateEnter()
    {
        practiceErrors = 0;
        currentTrialIndex = -1;        
        trials.Clear();
        responses.Clear();

        leftButton.image.color = buttonsOriginalColor;
        rightButton.image.color = buttonsOriginalColor;

        leftButton.image.sprite = buttonsOriginalSprite;
        rightButton.image.sprite = buttonsOriginalSprite;

        taskPanel.SetActive(false);
        instructionsPanel.SetActive(true);
        playButton.gameObject.SetActive(true);
        // Passing true lets GetComponentInChildren also search inactive children for the label.
        menuButton.GetComponentInChildren<TMP_Text>(true).text = "Quit";
        title.gameObject.SetActive(true);

        switch(currentStage)
        {
            case Stage.Greeting:
                title.text = "Rule Switch";
                instructionsText.text = "Welcome to Rule Switch! Please press Continue to learn how to play.";
                // The play button's label is a legacy UI Text, unlike the TMP label on the menu
                // button.
                playButton.GetComponentInChildren<Text>().text = "Continue";
                break;
            case Stage.ColorPractice:
                title.text = "Color Practice";
                instructionsText.text = "Tap on the button that corresponds to the color of the item above. Try to answer before the shape goes away!";
                playButton.GetComponentInChildren<Text>().text = "Practice";
                // Practice stages replace the list with a new set; the loop after it only writes
                // each trial to the console.
                trials = RuleSwitchSetMaker.ConstructPracticeSet(colorPractice: true, shapePractice: false);
                foreach((ProblemType, StimShape, StimColor) item in trials) { 
                    (ProblemType problemTypeEnum, StimColor stimColorEnum, StimShape stimShapeEnum) = (item.Item1, (StimColor)item.Item2, (StimShape)item.Item3);

                    Debug.Log($"{problemTypeEnum}, {stimColorEnum}, {stimShapeEnum}");
                }
                Debug.Log(" ");
                break;
            case Stage.ColorRemedial:
                title.text = "Color Remedial";
                instructionsText.text = "It looks like you had some wrong. Remember: tap on the button that corresponds to the color of the item above. Try to answer before the shape goes away!";
                playButton.GetComponentInChildren<Text>().text = "Try Again";
                trials = RuleSwitchSetMaker.ConstructPracticeSet(colorPractice: true, shapePractice: false);
                foreach ((ProblemType, StimShape, StimColor) item in trials) { 
                    (ProblemType problemTypeEnum, StimColor stimColorEnum, StimShape stimShapeEnum) = (item.Item1, (StimColor)item.Item2, (StimShape)item.Item3);

                    Debug.Log($"{problemTypeEnum}, {stimColorEnum}, {stimShapeEnum}");
                }
                Debug.Log(" ");
                break;
            case Stage.ShapePractice:
                // Capitalizes the first letter, turning "shape" into "Shape"; this needs a
                // non-empty noun.
                string capitalizedStimNounSingular = Char.ToUpper(stimNounSingular[0]) + stimNounSingular.Substring(1);
                title.text = capitalizedStimNounSingular + " Practice";
                instructionsText.text = "Now you should only pay attention to the " + stimNounPlural + ". Tap on the button that corresponds to the shape of the item above. Try to answer before the shape goes away!";
                playButton.GetComponentInChildren<Text>().text = "Practice";
                trials = RuleSwitchSetMaker.ConstructPracticeSet(colorPractice: false, shapePractice: true);
                foreach ((ProblemType, StimShape, StimColor) item in trials) { 
                    (ProblemType problemTypeEnum, StimColor stimColorEnum, StimShape stimShapeEnum) = (item.Item1, (StimColor)item.Item2, (StimShape)item.Item3);

                    Debug.Log($"{problemTypeEnum}, {stimColorEnum}, {stimShapeEnum}");
                }
                Debug.Log(" ");
                break;
            case Stage.ShapeRemedial:
                string capitalizedStimNounSingular2 = Char.ToUpper(stimNounSingular[0]) + stimNounSingular.Substring(1);
                title.text = capitalizedStimNounSingular2 + " Remedial";
                instructionsText.text = "It looks like you had some wrong. Remember: tap on the button that corresponds to the shape of the item above. Try to answer before the shape goes away!";
                playButton.GetComponentInChildren<Text>().text = "Try Again";
                trials = RuleSwitchSetMaker.ConstructPracticeSet(colorPractice: false, shapePractice: true);
                foreach ((ProblemType, StimShape, StimColor) item in trials) { 
                    (ProblemType problemTypeEnum, StimColor stimColorEnum, StimShape stimShapeEnum) = (item.Item1, (StimColor)item.Item2, (StimShape)item.Item3);

                    Debug.Log($"{problemTypeEnum}, {stimColorEnum}, {stimShapeEnum}");
                }
                Debug.Log(" ");
                break;
            case Stage.MixedPractice:
                title.text = "Mixed Practice";
                instructionsText.text = "Now you will practice both problem types together. The bottom of the screen will tell you what kind of problem it is, and the buttons will change accordingly. Try to answer before the shape goes away!";
                playButton.GetComponentInChildren<Text>().text = "Practice";
                trials = RuleSwitchSetMaker.ConstructPracticeSet(colorPractice: true, shapePractice: true);
                foreach ((ProblemType, StimShape, StimColor) item in trials) { 
                    (ProblemType problemTypeEnum, StimColor stimColorEnum, StimShape stimShapeEnum) = (item.Item1, (StimColor)item.Item2, (StimShape)item.Item3);

                    Debug.Log($"{problemTypeEnum}, {stimColorEnum}, {stimShapeEnum}");
                }
                Debug.Log(" ");
                break;
            case Stage.MixedRemedial:
                title.text = "Mixed Remedial";
                instructionsText.text = "It looks like you had some wrong. Remember: the bottom of the screen will tell you what kind of problem it is, and the buttons will change accordingly. Try to answer before the shape goes away!";
                playButton.GetComponentInChildren<Text>().text = "Try Again";
                trials = RuleSwitchSetMaker.ConstructPracticeSet(colorPractice: true, shapePractice: true);
                foreach ((ProblemType, StimShape, StimColor) item in trials) { 
                    (ProblemType problemTypeEnum, StimColor stimColorEnum, StimShape stimShapeEnum) = (item.Item1, (StimColor)item.Item2, (StimShape)item.Item3);

                    Debug.Log($"{problemTypeEnum}, {stimColorEnum}, {stimShapeEnum}");
                }
                Debug.Log(" ");
                break;
            case Stage.MixedAssessment:
                title.text = "Mixed Assessment";
                instructionsText.text = "Now you will play the mixed assessment for real! Try to answer before the shape goes away!";
                playButton.GetComponentInChildren<Text>().text = "Play";
                //Generating each block independently and concatenating them ensures a relatively equal distribution of trial types in each block.
                trials.AddRange(RuleSwitchSetMaker.ConstructSet(colorPractice: colorFirstAssessment, shapePractice: !colorFirstAssessment, rounds: ASSESSMENT_SINGLE_ROUNDS_FOR_EACH_STIM, startBasedOnColor: colorFirstAssessment));
                trials.AddRange(RuleSwitchSetMaker.ConstructSet(colorPractice: !colorFirstAssessment, shapePractice: colorFirstAssessment, rounds: ASSESSMENT_SINGLE_ROUNDS_FOR_EACH_STIM, startBasedOnColor: !colorFirstAssessment));
                trials.AddRange(RuleSwitchSetMaker.ConstructSet(colorPractice: true, shapePractice: true, rounds: ASSESSMENT_MIXED_ROUNDS_FOR_EACH_STIM, startBasedOnColor: colorFirstAssessment));
                trials.AddRange(RuleSwitchSetMaker.ConstructSet(colorPractice: true, shapePractice: true, rounds: ASSESSMENT_MIXED_ROUNDS_FOR_EACH_STIM, startBasedOnColor: !colorFirstAssessment));
                foreach((ProblemType, StimShape, StimColor) item in trials) { 
                    (ProblemType problemTypeEnum, StimColor stimColorEnum, StimShape stimShapeEnum) = (item.Item1, (StimColor)item.Item2, (StimShape)item.Item3);
                    
                    Debug.Log($"{problemTypeEnum}, {stimColorEnum}, {stimShapeEnum}");
                }
                Debug.Log(" ");
                break;
            default:
                // Any stage outside the known ones only logs an error and loads no trials.
                Debug.LogError("Stage unsupported: " + currentStage.ToString());
                break;
        }
    }
    /// <summary>
    /// On the greeting, a press advances the stage to ColorPractice and re-enters Instructions to
    /// show that stage's text and trials; in any later stage a press starts the trials through ITI.
    /// </summary>
    private void InstructionsStateUpdate()
    {
        if(currentStage == Stage.Greeting && playButtonClicked == true)
        {
            currentStage += 1;
            playButtonClicked = false;
            Instructions();
        }
        else if(playButtonClicked == true)
        {
            playButtonClicked = false;
            ITI();
        }
    }
    /// <summary>
    /// Hides the instructions panel and the play button before trials run.
    /// </summary>
    private void InstructionsStateExit()
    {
        instructionsPanel.SetActive(false);
        playButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Only the assessment waits itiTime. In other stages endTime keeps its last value, a feedback
    /// deadline or the initial zero, which has already passed, so ITI moves on at its first update.
    /// </summary>
    private void ITIStateEnter()
    {
        if(currentStage == Stage.MixedAssessment) { endTime = Time.time + itiTime; }
    }
    /// <summary>
    /// When the wait ends it moves to the next trial. Once the list is used up it picks the next
    /// stage, a remedial only when the practice stage flagged too many errors, and a remedial
    /// always goes on to the next practice. It then returns to Instructions, or ends in Done after
    /// the assessment.
    /// </summary>
    private void ITIStateUpdate()
    {
        if(Time.time >= endTime)
        {
            currentTrialIndex++;
            if(currentTrialIndex < trials.Count)
            {
                PreTask();
                return;
            }
            else
            {
                switch(currentStage)
                {
                    case Stage.ColorPractice:
                        if(shouldPlayRemedial == true) { currentStage = Stage.ColorRemedial; }
                        else                           { currentStage = Stage.ShapePractice; }
                        break;
                    case Stage.ColorRemedial: currentStage = Stage.ShapePractice;  break;
                    case Stage.ShapePractice:
                        if(shouldPlayRemedial == true) { currentStage = Stage.ShapeRemedial; }
                        else                           { currentStage = Stage.MixedPractice; }
                        break;
                    case Stage.ShapeRemedial: currentStage = Stage.MixedPractice;  break;
                    case Stage.MixedPractice:
                        if(shouldPlayRemedial == true) { currentStage = Stage.MixedRemedial; }
                        else                           { currentStage = Stage.MixedAssessment; }
                        break;
                    case Stage.MixedRemedial: currentStage = Stage.MixedAssessment; break;
                    case Stage.MixedAssessment:  currentStage = Stage.MAX;              break;
                    default:
                        Debug.LogError("Stage unsupported: " + currentStage.ToString());
                        break;
                }

                // Cleared here so a flag raised in one stage cannot send a later stage to
                // remedial.
                shouldPlayRemedial = false;
                if(currentStage == Stage.MAX)
                {
                    Done();
                }
                else
                {
                    Instructions();
                }
            }
        }
    }

    /// <summary>
    /// Grades the last response against the current trial; a wrong answer or a timeout shows the
    /// sad image and counts as a practice error. Remedial stages count errors but never set
    /// shouldPlayRemedial. In MixedPractice the first error leaves the flag false and the second
    /// sets it.
    /// </summary>
    private void FeedbackStateEnter()
    {        
        feedbackPanel.SetActive(true);
        if(CheckAnswer(responses[responses.Count-1], trials[currentTrialIndex].Item1, trials[currentTrialIndex].Item2, trials[currentTrialIndex].Item3))
        {            
            feedbackImage.sprite = feedbackHappy;
        }
        else
        {
            feedbackImage.sprite = feedbackSad;
            practiceErrors++;
            if(currentStage == Stage.ColorPractice || currentStage == Stage.ShapePractice)
            {
                if(practiceErrors > permissibleSinglePracticeErrors) { shouldPlayRemedial = true; }
            }
            else if(currentStage == Stage.MixedPractice)
            {
                if(practiceErrors > permissibleMixedPracticeErrors) { shouldPlayRemedial = true; }
            }
        }
        // Feedback stays up for feedbackTime, after which FeedbackStateUpdate fires ITI.
        endTime = Time.time + feedbackTime;
    }
    private void FeedbackStateUpdate()
    {
        if(Time.time >= endTime) { ITI(); }
    }
    private void FeedbackStateExit()
    {
        feedbackPanel.SetActive(false);
    }

    /// <summary>
    /// Shows the task panel with the stimulus present but invisible, shows the rule cue, and styles
    /// the buttons so left reads red and square and right reads blue and circle under either rule.
    /// </summary>
    private void PreTaskStateEnter()
    {
        taskPanel.SetActive(true);
        menuButton.GetComponentInChildren<TMP_Text>(true).text = "Quit";
        title.gameObject.SetActive(false);
        typeIndicator.gameObject.SetActive(true);
        stim.gameObject.SetActive(true);
        stim.color = Color.clear;

        var (problemTypeEnum, _, _) = trials[currentTrialIndex];
                
        leftButton.image.color = buttonsRedColor;
        rightButton.image.color = buttonsBlueColor;
        leftButton.image.sprite = buttonsSquareSprite;
        rightButton.image.sprite = buttonsCircleSprite;

        switch(problemTypeEnum)
        {
            case ProblemType.Color:
                title.text = "";
                typeIndicator.text = "Color";
                break;
            case ProblemType.Shape:
                title.text = "";
                string capitalizedStimNounSingular2 = Char.ToUpper(stimNounSingular[0]) + stimNounSingular.Substring(1);
                typeIndicator.text = capitalizedStimNounSingular2;
                break;
            default:
                Debug.Log($"Unknown problem type: {problemTypeEnum}");
                break;
        }

        // The stimulus appears only after preTaskTime seconds have passed, when PreTaskStateUpdate
        // fires Task.
        endTime = Time.time + preTaskTime;
    }
    private void PreTaskStateUpdate()
    {
        if(Time.time >= endTime) { Task(); }
    }

    /// <summary>
    /// Enables the buttons, picks the stimulus sprite and tint from the trial, and starts the
    /// response window and the stimulus display timer at the same moment.
    /// </summary>
    private void TaskStateEnter()
    {
        leftButton.interactable = true;
        rightButton.interactable = true;

        (_, StimShape stimShapeEnum, StimColor stimColorEnum) = trials[currentTrialIndex];      
        
        // Shapes use a color-specific sprite shown untinted, so the image is set to white.
        if(currentStimType == StimType.Shapes)
        {
            stim.color = Color.white;
            switch(stimShapeEnum)
            {
                case StimShape.Square:
                    switch(stimColorEnum)
                    {
                        case StimColor.Red:  stim.sprite = redSquare;  break;
                        case StimColor.Blue: stim.sprite = blueSquare; break;
                        default:        Debug.LogError("Stim unsupported: " + (StimShape.Square, StimColor.Blue).ToString()); break;
                    }
                    break;
                case StimShape.Circle:
                    switch(stimColorEnum)
                    {
                        case StimColor.Red: stim.sprite  = redCircle;  break;
                        case StimColor.Blue: stim.sprite = blueCircle; break;
                        default:        Debug.LogError("Stim unsupported: " + (StimShape.Square, StimColor.Blue).ToString()); break;
                    }
                    break;
                default:      Debug.LogError("Stim unsupported: " + (StimShape.Square, StimColor.Blue).ToString()); break;
            }
        }
        else if(currentStimType == StimType.CatsAndDogs)
        {
            // Cats stand for squares and dogs for circles; color is carried by tinting the sprite,
            // with red used for any value other than blue.
            switch(stimShapeEnum)
            {
                case StimShape.Square: stim.sprite = catSprite; break;
                default:               stim.sprite = dogSprite; break;
            }
            if(stimColorEnum == StimColor.Blue) { stim.color = Color.blue; }
            else { stim.color = Color.red; }
        }

        // presentationTime is the starting point for reaction times in LogResponse.
        presentationTime = BGC.Utility.Epoch.Time;
        endTime = Time.time + taskTime;
        //Display the stim for one second, and then hide it
        timeToTurnOffStim = Time.time + stimDisplayTime;
    }
    /// <summary>
    /// Each frame it hides the stimulus once its display time ends, then resolves the trial. The
    /// timeout is checked first, then left, then right, so a press in the same frame as the
    /// deadline counts as no response, and left wins over right. Each outcome adds one responses
    /// entry, logs it, clears its flag and leaves the state.
    /// </summary>
    private void TaskStateUpdate()
    {
        // Scores and logs only in MixedAssessment. A press maps to its color and shape, so a left
        // press (Red, Square) is a hit for a red stimulus under the color rule or for a square
        // under the shape rule. A timeout passes MAX, which matches neither, and lands in no
        // response.
        void LogResponse(StimColor responseColor, StimShape responseShape)
        {            
            if(currentStage == Stage.MixedAssessment)
            {
                bool correct = false;
                double responseTime = BGC.Utility.Epoch.Time;
                // Presented at 100.20 and pressed at 100.85 gives 0.65, in the units of
                // Epoch.Time.
                double reactionTime = responseTime - presentationTime;
                (ProblemType problemType, StimShape problemShape, StimColor problemColor) = trials[currentTrialIndex];

                if(problemType == ProblemType.Color && responseColor == problemColor)
                {
                    colorHits++;
                    colorHitReactionTimes.Add(reactionTime);
                    correct = true;
                    if(TrialIsSwitch) 
                    { 
                        switchHits++; 
                        switchHitReactionTimes.Add(reactionTime);
                    }
                    else     
                    { 
                        nonSwitchHits++; 
                        nonSwitchHitReactionTimes.Add(reactionTime);
                    }
                    totalHits++;
                    allHitReactionTimes.Add(reactionTime);
                }
                else if(problemType == ProblemType.Shape && responseShape == problemShape)
                {
                    shapeHits++;
                    shapeHitReactionTimes.Add(reactionTime);
                    correct = true;
                    if(TrialIsSwitch) 
                    { 
                        switchHits++;
                        switchHitReactionTimes.Add(reactionTime);
                    }
                    else     
                    { 
                        nonSwitchHits++; 
                        nonSwitchHitReactionTimes.Add(reactionTime);
                    }
                    totalHits++;
                    allHitReactionTimes.Add(reactionTime);
                }
                else if(responseColor == StimColor.MAX)
                {
                    if(CurrentProblemType == ProblemType.Color) { colorNoResponses++; }
                    else                                        { shapeNoResponses++; }
                    if(TrialIsSwitch) { switchNoResponses++; }
                    else              { nonSwitchNoResponses++; }
                    totalNoResponses++;
                }
                else
                {
                    if(CurrentProblemType == ProblemType.Color) { colorMisses++; }
                    else                                        { shapeMisses++; }
                    if(TrialIsSwitch) { switchMisses++; }
                    else              { nonSwitchMisses++; }
                    totalMisses++;
                }
                
                // Arguments are the block label, trial index, rule, color and shape, whether both
                // rules point to the same button (red square or blue circle), the response color
                // and shape, correctness, the switch flag, and the three times.
                trialLog.LogRuleSwitchTrial(
                    //Assessment block
                    (GetCurrentAssessmentBlock()).ToString(),

                    //Presented trial info
                    currentTrialIndex,      //trial index
                    CurrentProblemType.ToString(),
                    CurrentStimColor.ToString(),
                    CurrentStimShape.ToString(),
                    (CurrentStimColor == StimColor.Red && CurrentStimShape == StimShape.Square) ||
                    (CurrentStimColor == StimColor.Blue && CurrentStimShape == StimShape.Circle),
                    
                    //Responses
                    responseColor.ToString(),
                    responseShape.ToString(),

                    correct,
                    TrialIsSwitch,
                    
                    presentationTime,        //time stim was displayed
                    responseTime,            //time response was logged
                    reactionTime             //reaction time
                );
            }
        }

        // Practice and remedial stages go through Feedback; the assessment goes straight to ITI
        // without feedback.
        void Transition()
        {
            if(currentStage == Stage.ColorPractice || currentStage == Stage.ColorRemedial ||
               currentStage == Stage.ShapePractice || currentStage == Stage.ShapeRemedial ||
               currentStage == Stage.MixedPractice || currentStage == Stage.MixedRemedial)
            {
                Feedback();
            }
            else
            {
                ITI();
            }
        }

        // Hiding the stimulus by color keeps the trial open for the rest of taskTime after it
        // disappears.
        if(Time.time >= timeToTurnOffStim) { stim.color = Color.clear; }

        //Time's up
        if(Time.time >= endTime)
        {
            // Records a timeout as MAX so FeedbackStateEnter grades it as wrong.
            responses.Add(Direction.MAX);                 
            LogResponse(StimColor.MAX, StimShape.MAX);
            Transition();
        }
        //Left button clicked
        else if(leftButtonClicked == true)
        {
            responses.Add(Direction.Left);
            LogResponse(StimColor.Red, StimShape.Square);
            leftButtonClicked = false;
            Transition();
        }
        //Right button clicked
        else if(rightButtonClicked == true)
        {
            responses.Add(Direction.Right);
            LogResponse(StimColor.Blue, StimShape.Circle);
            rightButtonClicked = false;
            Transition();
        }
    }
    /// <summary>
    /// Hides the stimulus and cue and disables the buttons, so clicks between trials cannot raise
    /// flags.
    /// </summary>
    private void TaskStateExit()
    {
        stim.gameObject.SetActive(false);
        typeIndicator.gameObject.SetActive(false);
        leftButton.interactable = false;
        rightButton.interactable = false;
    }

    /// <summary>
    /// Shows the done panel and menu, sends the summary, then closes the trial log. Each group's
    /// rate is hits / (hits + misses + no responses), so 8 color hits, 1 miss and 1 no response
    /// give 0.8. A group with no trials yields NaN for its rate, and a group with no hits yields
    /// NaN for its mean reaction time.
    /// </summary>
    private void DoneStateEnter()
    {
        taskPanel.SetActive(false);
        donePanel.SetActive(true);
        menuButton.gameObject.SetActive(true);

        LogManager.LogRuleSwitchSummary(
            startTime, Epoch.Time, baseStageInfo.Serialize(),

            //Color hits and misses
            colorHits,
            colorMisses,
            colorNoResponses,
            (float) colorHits / (float) (colorHits+colorMisses+colorNoResponses),
            colorHitReactionTimes.Sum() / colorHitReactionTimes.Count,

            //Shape hits and misses
            shapeHits,
            shapeMisses,
            shapeNoResponses,
            (float) shapeHits / (float) (shapeHits+shapeMisses+shapeNoResponses),
            shapeHitReactionTimes.Sum() / shapeHitReactionTimes.Count,

            //Switch hits and misses
            switchHits,
            switchMisses,
            switchNoResponses,
            (float) switchHits / (float) (switchHits+switchMisses+switchNoResponses),
            switchHitReactionTimes.Sum() / switchHitReactionTimes.Count,
            
            //Non-switch hits and misses
            nonSwitchHits,
            nonSwitchMisses,
            nonSwitchNoResponses,
            (float) nonSwitchHits / (float) (nonSwitchHits+nonSwitchMisses+nonSwitchNoResponses),
            nonSwitchHitReactionTimes.Sum() / nonSwitchHitReactionTimes.Count,

            //Total hits and misses
            totalHits,
            totalMisses,
            totalNoResponses,
            (float) totalHits / (float) (totalHits+totalMisses+totalNoResponses),
            allHitReactionTimes.Sum() / allHitReactionTimes.Count
        );

        FinishTask();
    }
    /// <summary>
    /// Done has no outgoing transitions, so the machine stays here.
    /// </summary>
    private void DoneStateUpdate()
    {
        
    }
    private void DoneStateExit()
    {

    }

#endregion //States
    /// <summary>
    /// Builds every state from its Enter, Exit and Update methods, with no exit action for ITI and
    /// PreTask. It registers these moves: Entry to Instructions, Instructions to itself or ITI, ITI
    /// to PreTask, Instructions or Done, PreTask to Task, Task to Feedback or ITI, and Feedback to
    /// ITI.
    /// </summary>
    private StateMachine<StateBool, StateTrigger> ConstructStateMachine()
    {
        StateMachine<StateBool, StateTrigger> sm = new StateMachine<StateBool, StateTrigger>(stateMachineVerbosity);

        State entryState = new UpdatingLambdaState(entryStateName, EntryStateEnter, EntryStateExit, EntryStateUpdate);
        State instructionsState = new UpdatingLambdaState(instructionsStateName, InstructionsStateEnter, InstructionsStateExit, InstructionsStateUpdate);
        State itiState = new UpdatingLambdaState(itiStateName, ITIStateEnter, null, ITIStateUpdate);
        State feedbackState = new UpdatingLambdaState(feedbackStateName, FeedbackStateEnter, FeedbackStateExit, FeedbackStateUpdate);
        State preTaskState = new UpdatingLambdaState(preTaskStateName, PreTaskStateEnter, null, PreTaskStateUpdate);
        State taskState = new UpdatingLambdaState(taskStateName, TaskStateEnter, TaskStateExit, TaskStateUpdate);
        State doneState = new UpdatingLambdaState(doneStateName, DoneStateEnter, DoneStateExit, DoneStateUpdate);
        
        sm.AddEntryState(entryState);
        sm.AddState(instructionsState);
        sm.AddState(itiState);
        sm.AddState(feedbackState);
        sm.AddState(preTaskState);
        sm.AddState(taskState);
        sm.AddState(doneState);

        sm.AddTransition(entryState, instructionsState, sm.CreateTriggerCondition(StateTrigger.Instructions));
        
        //Should be able to transition from and to the instructions state
        sm.AddTransition(instructionsState, instructionsState, sm.CreateTriggerCondition(StateTrigger.Instructions));
        sm.AddTransition(instructionsState, itiState, sm.CreateTriggerCondition(StateTrigger.ITI));

        sm.AddTransition(itiState, preTaskState, sm.CreateTriggerCondition(StateTrigger.PreTask));
        sm.AddTransition(preTaskState, taskState, sm.CreateTriggerCondition(StateTrigger.Task));
        sm.AddTransition(taskState, feedbackState, sm.CreateTriggerCondition(StateTrigger.Feedback));
        sm.AddTransition(feedbackState, itiState, sm.CreateTriggerCondition(StateTrigger.ITI));

        //Directly from task to ITI
        sm.AddTransition(taskState, itiState, sm.CreateTriggerCondition(StateTrigger.ITI));

        //For the assessment, we want to transition right from the ITI back to instructions to restart this
        sm.AddTransition(itiState, instructionsState, sm.CreateTriggerCondition(StateTrigger.Instructions));

        //Done
        sm.AddTransition(itiState, doneState, sm.CreateTriggerCondition(StateTrigger.Done));
        
        return sm;
    }

    ///<summary>
    ///Sets the stimulus type.
    /// </summary>
    private void SetGameModes(StimType ruleSwitchMode = StimType.Shapes)
    {
        // Read by TaskStateEnter to choose between shape sprites and tinted cat and dog sprites.
        currentStimType = ruleSwitchMode;
    }

    /// <summary>
    /// Writes the end entry, then closes the log file and clears the reference.
    /// </summary>
    private void FinishTask()
    {
        trialLog.RuleSwitchTrialEnd();
        
        if(trialLog != null)
        {
            trialLog.CloseFile(true);
            trialLog = null;
        }
    }

    /// <summary>
    /// Copies the stage settings: the stimulus type, the pre-task delay converted to float, and,
    /// through Convert.ToBoolean, whether the color block comes first.
    /// </summary>
    private void SetParameters(Stimuli.RuleSwitchStageInfo rsParams)
    {
        //Set task related parameters
        SetGameModes(rsParams.StimType);
        preTaskTime = (float) rsParams.PreTaskTime;
        colorFirstAssessment = Convert.ToBoolean(rsParams.FirstAssessment);
    }
    /// <summary>
    /// ModePanel focus hooks; this panel takes no action when focus changes.
    /// </summary>
    public override void FocusAcquired()
    {
    }
    public override void FocusLost()
    {
    }
}
