using System;
using System.Collections;
using System.Collections.Generic;
using BGC.Scripting;
using BGC.StateMachine;
using BGC.UI.Panels;
using BGC.Utility;
using Stimuli;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
/// <summary>
/// Class <c>D2Engine</c> serves as the master for all the activities in the D2 task. This includes the initialization of the dynamic
/// UI components in the task and managing the various states that make up the task. Each state represents a procedure that the participant
/// must complete before moving onto the next. These procedures are defined in the state machine built by <c>ConstructStateMachine</c>.
/// </summary>
/// <remarks>
/// This is the overall layout for the states.
/// Within some states, more states can be defined.
///
/// Title
/// Init
/// Explanation
///     Dog Instructions
///         Dog Instructions 2 (Remedial)
///         Dog Practice
///         Dog Pre-Assessment Instructions
///         Dog Assessment
///     Monkey Instructions
///         Monkey Instructions 2 (Remedial)
///         Monkey Practice
///         Monkey Pre-Assessment Instructions
///         Monkey Assessment
///     Mixed Instructions
///         Mixed Instructions 2 (Remedial)
///         Mixed Practice
///         Mixed Pre-Assessment Instructions
///         Mixed Assessment
/// Done
///
/// </remarks>
public partial class D2Engine : ModePanel, IPointerClickHandler
{
    public const string titleStateName = "Title";
    public const string initStateName = "Init";
    public const string explanationStateName = "Explanation";
    public const string dogInstructionStateName = "Dog Instructions";
    public const string dogRemedialInstructionStateName = "Dog Remedial Instructions";
    public const string dogPracticeStateName = "Dog Practice";
    public const string dogPreAssessmentInstructionStateName = "Dog Pre-Assessment Instructions";
    public const string dogAssessmentStateName = "Dog Assessment";
    public const string monkeyInstructionStateName = "Monkey Instructions";
    public const string monkeyRemedialInstructionStateName = "Monkey Remedial Instructions";
    public const string monkeyPracticeStateName = "Monkey Practice";
    public const string monkeyPreAssessmentInstructionStateName = "Monkey Pre-Assessment Instructions";
    public const string monkeyAssessmentStateName = "Monkey Assessment";
    public const string mixedInstructionStateName = "Mixed Instructions";
    public const string mixedRemedialInstructionStateName = "Mixed Remedial Instructions";
    public const string mixedPracticeStateName = "Mixed Practice";
    public const string mixedPreAssessmentInstructionStateName = "Mixed Pre-Assessment Instructions";
    public const string mixedAssessmentStateName = "Mixed Assessment";
    public const string letterExplanationStateName = "Letter Explanation";
    public const string letterInstructionStateName = "Letter Instructions";
    public const string letterRemedialInstructionStateName = "Letter Remedial Instructions";
    public const string letterPracticeStateName = "Letter Practice";
    public const string letterPreAssessmentInstructionStateName = "Letter Pre-Assessment Instructions";
    public const string letterAssessmentStateName = "Letter Assessment";
    public const string doneStateName = "Done";
    public const string smileyDogStateName = "Smiley Dog";
    public const string smileyDogState2Name = "Smiley Dog2";
    public const string sadDogStateName = "Sad Dog";
    public const string smileymonkeyStateName = "Smiley monkey";
    public const string smileyMonkeyState2Name = "Smiley monkey2";
    public const string sadmonkeyStateName = "Sad monkey";
    public const string smileyMixedStateName = "Smiley Mixed";
    public const string smileyMixedState2Name = "Smiley Mixed2";
    public const string sadMixedStateName = "Sad Mixed";
    public const string smileyLetterStateName = "Smiley Letter";
    public const string smileyLetterState2Name = "Smiley Letter2";
    public const string sadLetterStateName = "Sad Letter";

    private const float INTENDED_SCREEN_HEIGHT = 1536f;
    private const int PRACTICE_TRIALS = 2;

    [Header("Debugging")]
    [SerializeField] private bool stateMachineVerbosity;

    [Header("Engine References")]
    [SerializeField] private D2StimulusSet stimulusSet;
    [SerializeField] private D2TrialBuilder trialBuilder;

    [Header("Task Behavior")]
    [SerializeField] private StimSet stimSet = StimSet.Letters;

    [Header("UI References")]
    [SerializeField] private Canvas canvas;
    [SerializeField] private GameObject assessmentPanel;
    [SerializeField] private GameObject overlayPanel;
    [SerializeField] private GameObject statsTextArea;
    [SerializeField] private GameObject gameModePanel;
    [SerializeField] private TMP_Dropdown dropdown;
    [Header("Instructional Elements")]
    [SerializeField] private GameObject statsPanel;
    [SerializeField] private GameObject practiceMessage;
    [SerializeField] private Text statsTitleField;
    [SerializeField] private Font textFont;

    [Header("Flow Buttons")]
    [SerializeField] private Button nextButton;
    [SerializeField] private Button playButton;
    [SerializeField] private Button menuButton;

    [Header("Tutorial Animations")]
    [SerializeField] private TutorialAnimationController tutorialTapAnim;
    [SerializeField] private AnimationClip dogTutorial;
    [SerializeField] private AnimationClip monkeyTutorial;
    [SerializeField] private AnimationClip mixedTutorial;
    [SerializeField] private AnimationClip letterTutorial;

    [Header("Feedback")]
    [SerializeField] private Image blankIcon;
    [SerializeField] private Image smileyFace;
    [SerializeField] private Image sadFace;

    [Header("Assessment Timers")]
    [SerializeField] private AssessmentTimer screenBlankTimer;
    [SerializeField] private AssessmentTimer sequentialRevealTimer;
    [SerializeField] private AssessmentTimer sequentialRevealCheckmarkTimer;
    [SerializeField] private AssessmentTimer endBufferTimer;
    [SerializeField] private AssessmentTimer shortTimer;
    [SerializeField] private AssessmentTimer longTimer;

    [Header("Prefabs")]
    [SerializeField] private Button clickableInstructionButton;
    [SerializeField] private D2Button cancellationButton;
    [SerializeField] private GameObject floatingScreenTapper;
    private GameObject tempTapper;

    private Button currentInstructionButton;
    private double assessmentStartTime;
    
    private int row;
    
    private int mainAssessmentHits;
    private int mainAssessmentMisses;
    private int mainAssessmentFalseAlarms;
    private int mainAssessmentCorrectRejections;
    private int perfectMainAssessmentRows;
    private int totalMainAssessmentRows;
    
    private int rowErrors;
    private int imperfectRows;
    private int trialNumber;
    private int lastGlyph;
    private int previousGlyph;

    public int lastSelectionPosition;
    public double lastSelectionTimeorStartOfRow;
    
    private int assessmentNumItems;
    private int assessmentHits;
    private int assessmentMisses;
    private int assessmentCorrectRejections;
    private int assessmentFalseAlarms;
    private int assessmentNumRows;
    
    private bool lastRowPerfect;
    private bool remedial;
    
    private bool dogsPracticeDone;
    private bool monkeysPracticeDone;

    private bool mixedPracticeDone;
    private bool letterPracticeDone;

    private bool lastMarked;

    private bool tapperActive;
    
    private StateMachine<D2StateEnums.StateBool, D2StateEnums.StateTrigger> d2stateMachine;
    
    public Dictionary<D2StimulusSet.D2Stim, Sprite> d2StimSpritePairs;
    private float fullAssessmentTimeLimit;

    /// <value>
    /// The base stage info used in this sub-task
    /// </value>
    public CancellationTaskStageInfo baseStageInfo;
    private GlobalRuntimeContext scriptContext;

    /// <value>
    /// Logs all events from this sub-task
    /// </value>
    public D2ActionLog eventLog;
    /// <value>
    /// Logs all trials from this sub-task
    /// </value>
    public D2Log trialLog;
    private ConfigurationOptions configuration;

    public Sprite DogTarget => d2StimSpritePairs[D2StimulusSet.D2Stim.DogTarget];
    public Sprite MonkeyTarget => d2StimSpritePairs[D2StimulusSet.D2Stim.MonkeyTarget];
    public Sprite DogDistractor1 => d2StimSpritePairs[D2StimulusSet.D2Stim.DogDistractor1];
    public Sprite DogDistractor2 => d2StimSpritePairs[D2StimulusSet.D2Stim.DogDistractor2];
    public Sprite DogDistractor3 => d2StimSpritePairs[D2StimulusSet.D2Stim.DogDistractor3];
    public Sprite MonkeyDistractor1 => d2StimSpritePairs[D2StimulusSet.D2Stim.MonkeyDistractor1];
    public Sprite MonkeyDistractor2 => d2StimSpritePairs[D2StimulusSet.D2Stim.MonkeyDistractor2];
    public Sprite MonkeyDistractor3 => d2StimSpritePairs[D2StimulusSet.D2Stim.MonkeyDistractor3];

    public List<string> NonTargets { get; private set; }

    /// <value>
    /// The glyph buttons currently on screen, by row
    /// </value>
    public List<List<D2Button>> D2Buttons { get; private set; }

    public State CurrentState => d2stateMachine.CurrentState;

    public StimulusType CurrentStimulusType { get; private set; }

    private bool InPracticeState { get; set; }

    public float AvgRowsPerPractice => singleAssessmentTimeLimit / (timePerRow + 1f);

    private float DogTutorialTime => dogTutorial.length;
    private float MonkeyTutorialTime => monkeyTutorial.length;
    private float MixedTutorialTime => mixedTutorial.length;
    private float LetterTutorialTime => letterTutorial.length;

    public ConfigurationOptions Configuration => configuration;
    
    private void Awake()
    {
        d2StimSpritePairs = stimulusSet.InitializeStimSpritePairs();
        playButton.onClick.AddListener(Play);
        nextButton.onClick.AddListener(NextButtonClick);
        d2stateMachine = ConstructStateMachine();
        d2stateMachine.Start();
    }

    void Update()
    {
    }

    /// <summary>
    /// Function advances the state machine to the next state. In monkeys-only mode it takes the monkeys-only path
    /// from the explanation and monkey feedback states.
    /// </summary>
    public void Play()
    {
        tutorialTapAnim.StartInactiveState();
        statsPanel.gameObject.SetActive(false);
        gameModePanel.SetActive(false);
        if (d2stateMachine.CurrentState.Name == smileyMonkeyState2Name && stimSet == StimSet.MonkeysOnly)
        {
            d2stateMachine.ActivateTriggerImmediate(D2StateEnums.StateTrigger.NextMonkeysOnlyState);
        }
        else if (d2stateMachine.CurrentState.Name == explanationStateName && stimSet == StimSet.MonkeysOnly)
        {
            d2stateMachine.ActivateTriggerImmediate(D2StateEnums.StateTrigger.NextMonkeysOnlyState);
        }
        else
        {
            d2stateMachine.ActivateTriggerImmediate(D2StateEnums.StateTrigger.NextState);
        }

        if (currentInstructionButton != null)
        {
            Destroy(currentInstructionButton.gameObject);
        }
        assessmentStartTime = Epoch.Time;
    }

    /// <summary>
    /// Sets the <see cref="CancellationTaskStageInfo"/>, <see cref="ConfigurationOptions"/>, and other data needed to start the task
    /// </summary>
    /// <param name="baseStageInfo"></param>
    /// <param name="scriptContext"></param>
    public void BeginTask(CancellationTaskStageInfo baseStageInfo, GlobalRuntimeContext scriptContext)
    {
        this.baseStageInfo = baseStageInfo;
        this.scriptContext = scriptContext;
        ApplyConfiguration();
        eventLog = new D2ActionLog();
        trialLog = new D2Log();
        SetGameModes(baseStageInfo.StimSet);
        eventLog.LogD2ActionStart(stimSet, baseStageInfo.Serialize());
        trialLog.LogD2TrialStart(stimSet, baseStageInfo.Serialize());
        Play();
    }

    /// <summary>
    /// Stops logging events and trials, writes these logs to file, then creates new logs for future tasks
    /// </summary>
    public void FinishTask()
    {
        eventLog.LogD2ActionEnd();
        trialLog.LogD2TrialEnd();
        if (eventLog != null) // Should be true, but just in case.
        {
            eventLog.CloseFile(true);
            eventLog = null; // Force recreation of the event log during the next task.
        }
        if (trialLog != null) // Should be true, but just in case.
        {
            trialLog.CloseFile(true);
            trialLog = null; // Force recreation of the trial log during the next task.
        }
    }

    /// <returns>The base <see cref="CancellationTaskStageInfo"/> used in this task</returns>
    public CancellationTaskStageInfo GetBaseStageInfo()
    {
        return baseStageInfo;
    }

    /// <returns>The selected <see cref="StimSet"/> used in this task</returns>
    public StimSet GetStimSet()
    {
        return stimSet;
    }

    /// <summary>
    /// Callback that handles when a pointer click occurs. Call HighlightLetter() to determine what letter was last clicked on.
    /// It will then call the appropriate method to mark the selected letter in either practice or assessment mode.
    /// </summary>
    /// <param name="eventData"></param>
    public void OnPointerClick(PointerEventData eventData)
    {
        // The entry for this pointer is cleared first, so HighlightLetter always treats the tap as
        // a new target and sets the highlight afresh, even if the same glyph was highlighted
        // before.
        highlightedLetters[eventData.pointerId] = null;
        HighlightLetter(eventData.pointerId, eventData.position);
        
        if (InPracticeState)
        {
            if (highlightedLetters[eventData.pointerId] != null)
            {
                D2Button target = highlightedLetters[eventData.pointerId].GetComponent<D2Button>();
                MarkPractice(target);
            }
        }
        else
        {
            if (highlightedLetters[eventData.pointerId] != null)
            {
                MarkAssessment(highlightedLetters[eventData.pointerId].GetComponent<D2Button>());
            }
        }

        // The highlight is only a transient hover marker; it is removed after the tap is handled,
        // whether or not the glyph was marked.
        if (highlightedLetters[eventData.pointerId] != null)
            highlightedLetters[eventData.pointerId].GetComponent<D2Button>().Highlighted = false;
    }
    
    public void HighlightLetter(int id, Vector2 position)
    {
        PointerEventData eventData = new PointerEventData(null);
        Vector3[] corners = new Vector3[4];
        if (D2Buttons.Count > 0)
        {
            D2Buttons[0][0].GetComponent<RectTransform>().GetWorldCorners(corners);
        }  
        // The hit test uses the position of the pointer that raised the click, so with several
        // pointers the glyph found is the one under that pointer.
        eventData.position = position;
        
        // Get all UI objects under this pointer.
        GameObject validTarget = null;
        GraphicRaycaster raycaster = GetComponentInParent<GraphicRaycaster>();
        List<RaycastResult> results = new List<RaycastResult>();
        raycaster.Raycast(eventData, results);
        // Only the first raycast hit tagged "CancellationButton" counts; taps on anything else
        // leave validTarget null, and no glyph is marked.
        for (int i = 0; i < results.Count; i++)
        {
            RaycastResult result = results[i];
            if (result.gameObject.CompareTag("CancellationButton"))
            {
                validTarget = result.gameObject;
                break;
            }
        }

        // Returning early when the target has not changed avoids toggling Highlighted off and on
        // for the same glyph.
        if (highlightedLetters[id] == validTarget)
        {
            return;
        }
        
        if (highlightedLetters[id] != null)
        {
            highlightedLetters[id].GetComponent<D2Button>().Highlighted = false;
        }
        if (validTarget != null)
        {
            validTarget.GetComponent<D2Button>().Highlighted = true;
        }

        highlightedLetters[id] = validTarget;
    }

    /// <summary>
    /// Method that enables a user to mark a letter that is in the row and is a target. Method then checks for the condition
    /// of a player win, and updates the next steps as necessary.
    /// </summary>
    /// <param name="button">sends in the letter that needs to be marked</param>
    private void MarkPractice(D2Button button)
    {
        // Practice tracks a single next target, the first unmarked target in the row, so the
        // participant must mark targets from left to right.
        D2Button target = FindNextTarget();
        // CompareTo returning 0 means the tapped glyph is that next target; only then is it marked
        // and the hint tapper removed.
        if (target != null && button.CompareTo(target) == 0)
        {
            button.ToggleState(eventLog, trialLog, stimSet);
            button.ShowFeedback(true);
            Destroy(tempTapper);
            tapperActive = false;
            practiceMessage.SetActive(false);
        }
        else if (target != null && button.CompareTo(target) == 1)
        {
            rowErrors++;
            if (!tapperActive)
            {
                ScreenTapObject(FindNextTarget().gameObject);
            }
            var text = practiceMessage.GetComponent<Text>();
            switch (CurrentStimulusType)
            {
                case StimulusType.Dog:
                    text.text = configuration.PracticeWrongDog;
                    break;
                case StimulusType.Monkey:
                    text.text = configuration.PracticeWrongMonkey;
                    break;
                case StimulusType.Mixed:
                    text.text = configuration.PracticeWrongMixed;
                    break;
                case StimulusType.Letter:
                    text.text = configuration.PracticeWrongLetter;
                    break;
                default:
                    Debug.Log(
                        $"Unexpected CurrentStimulusType, {CurrentStimulusType}");
                    break;
            }
            text.resizeTextForBestFit = true;
            text.resizeTextMaxSize = instructionsFontSize;
            practiceMessage.gameObject.SetActive(true);
        }
        else if (button.GetState() == D2Button.State.Marked)
        {
            var text = practiceMessage.GetComponent<Text>();
            text.text = "Your selections are permanent. You cannot change your mind.";
            practiceMessage.gameObject.SetActive(true);
        }
        else if (button.CompareToLastGlyph(lastGlyph) == -1)
        {
            var text = practiceMessage.GetComponent<Text>();
            text.text = "You cannot go back.";
            practiceMessage.gameObject.SetActive(true);
        }
        else
        {
            rowErrors++;
            button.ToggleState(eventLog, trialLog, stimSet);
            button.ShowCheckmark(true);
            button.ShowFeedback(true);
            var text = practiceMessage.GetComponent<Text>();
            switch (CurrentStimulusType)
            {
                case StimulusType.Dog:
                    text.text = configuration.PracticeDogsInstruction;
                    break;
                case StimulusType.Monkey:
                    text.text = configuration.PracticeMonkeysInstruction;
                    break;
                case StimulusType.Mixed:
                    text.text = configuration.PracticeMixedInstruction;
                    break;
                case StimulusType.Letter:
                    text.text = configuration.PracticeLettersInstruction;
                    break;
                default:
                    Debug.Log(
                        $"Unexpected CurrentStimulusType, {CurrentStimulusType}");
                    break;
            }

            text.resizeTextForBestFit = true;
            text.resizeTextMaxSize = instructionsFontSize;
            practiceMessage.SetActive(true);
            
            // The target is null once every target in the row is marked; SetTarget is only called
            // on a real next target.
            if (target != null)
            {
                target.SetTarget();
            }
        }
        // Once no unmarked target remains in the row, the dog practice points the tapper at the
        // next button so the participant knows to move on.
        if (FindNextTarget() == null)
        {
            if (d2stateMachine.CurrentState.Name == dogPracticeStateName)
            {
                var text = practiceMessage.GetComponent<Text>();
                text.text = configuration.PracticeContinueInstruction;
                text.resizeTextForBestFit = true;
                text.resizeTextMaxSize = instructionsFontSize;
                practiceMessage.SetActive(true);
                if (!tapperActive)
                {
                    ScreenTapObject(nextButton.gameObject);
                }
            }
        }
    }

    /// <summary>
    /// Method will check to see if the button has been marked yet. If it hasn't, than it can be toggled and logged. If cancellation tasks are
    /// now marked, show a checkmark on that glyph during post-game feedback.
    /// </summary>
    /// <param name="button"></param>
    private void MarkAssessment(D2Button button)
    {
        // In the assessment a glyph can only go from unmarked to marked; taps on a marked glyph
        // are ignored, so selections are permanent there as well.
        if (button.GetState() != D2Button.State.Marked)
        {
            button.ToggleState(eventLog, trialLog, stimSet);
            if (button.GetState() == D2Button.State.Marked)
            {
                button.ShowCheckmark(true);
            }
        }
    }

    /// <summary>
    /// Method returns the first letter in D2Buttons that is the target and has not been clicked on.
    /// </summary>
    /// <returns></returns>
    private D2Button FindNextTarget()
    {
        // Only D2Buttons[0], the first row, is searched. If D2Buttons is empty this index throws,
        // so it must only be called while a row is on screen.
        for (int i = 0; i < D2Buttons[0].Count; i++)
        {
            if (D2Buttons[0][i].IsTarget() && D2Buttons[0][i].GetState() != D2Button.State.Marked)
            {
                return D2Buttons[0][i];
            }
        }
        return null;
    }
    
    /// <summary>
    /// Determines if all glyphs on the screen are marked correctly.
    /// </summary>
    private bool CurrentRowPerfect()
    {
        for (int i = 0; i < D2Buttons[0].Count; i++)
        {
            // A row is perfect only when every target is marked and no non-target is marked; one
            // miss or one false alarm makes it imperfect.
            if (D2Buttons[0][i].IsTarget() != (D2Buttons[0][i].GetState() == D2Button.State.Marked))
            {
                return false;
            }
        }
        return true;
    }
    
    /// <summary>
    /// Used for Letter assessment. Not letting user go back or change their mind. Finds how far a participant has marked
    /// when they come across a glyph that they are trying to go back to or change their mind on.
    /// </summary>
    /// <returns>
    /// Returns false in the case that the user has changed their mind on a glyph or has tried to go back to an earlier
    /// Row and replace a selection. Returns true when the user has picked the next glyph they need to mark.
    /// </returns>
    public bool ConfirmCoordinate(int row, int glyph, bool marked) {
        // Moving forward past lastGlyph is always accepted. The old position is kept in
        // previousGlyph so the participant can still step back within one glyph's gap.
        if (glyph > lastGlyph) {
            previousGlyph = lastGlyph;
            lastGlyph = glyph;
            lastMarked = true;
            return true;
        }
        // Tapping the current glyph again is allowed and records whether it ended marked.
        if (glyph == lastGlyph) {
            lastMarked = marked;
            return true;
        }
        // Going back is only allowed as far as previousGlyph, and only if the last glyph was left
        // unmarked. For example, with previousGlyph 3, lastGlyph 5 and lastMarked false, glyph 4
        // is accepted and glyph 2 is refused.
        if (glyph >= previousGlyph && !lastMarked) {
            previousGlyph = glyph;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Controls next button's behavior in Practice State. When clicked, the next button values will be initialized and send the user
    /// to the next state depending on how many mistakes were made per row. Method is called from Next() when next button clicked.
    /// </summary>
    public void HandlePracticeNextClick()
    {
        practiceMessage.SetActive(false);
        // trialNumber 0 together with remedial means the remedial practice round has just been
        // completed, so this stimulus type's practice is flagged done and will not loop again.
        if (trialNumber == 0 && remedial)
        {
            switch (CurrentStimulusType)
            {
                case StimulusType.Dog:
                    dogsPracticeDone = true;
                    break;
                case StimulusType.Monkey:
                    monkeysPracticeDone = true;
					break;
                case StimulusType.Mixed:
                    mixedPracticeDone = true;
                    break;
                case StimulusType.Letter:
                    letterPracticeDone = true;
                    break;
            }
            remedial = false;
        }

        // A row with one or more errors adds one to imperfectRows; the number of errors within the
        // row does not matter.
        if (rowErrors > 0)
        {
            imperfectRows++;
        }
        // When the count reaches PRACTICE_TRIALS (2), a decision is made; before that, another
        // practice trial is run.
        if (trialNumber >= PRACTICE_TRIALS)
        {
            if (dogsPracticeDone && CurrentStimulusType == StimulusType.Dog)
            {
                d2stateMachine.ActivateTriggerImmediate(D2StateEnums.StateTrigger.NextState);
            }
            else if (monkeysPracticeDone && CurrentStimulusType == StimulusType.Monkey)
            {
                d2stateMachine.ActivateTriggerImmediate(D2StateEnums.StateTrigger.NextState);
            }
            else if (mixedPracticeDone && CurrentStimulusType == StimulusType.Mixed)
            {
                d2stateMachine.ActivateTriggerImmediate(D2StateEnums.StateTrigger.NextState);
            }
            else if (letterPracticeDone && CurrentStimulusType == StimulusType.Letter)
            {
                d2stateMachine.ActivateTriggerImmediate(D2StateEnums.StateTrigger.NextState);
            }
            else
            {
                // More than one imperfect row sends the participant to the remedial instructions.
                // A type that has already been through remedial always moves on, even with errors.
                if (imperfectRows > 1)
                {
                    remedial = true;
                    d2stateMachine.ActivateTriggerImmediate(D2StateEnums.StateTrigger.Remedial);
                }
                else
                {
                    d2stateMachine.ActivateTriggerImmediate(D2StateEnums.StateTrigger.NextState);
                }
            }
        }
        else
        {
            d2stateMachine.ActivateTriggerImmediate(D2StateEnums.StateTrigger.NextTrial);
        }
    }

    /// <summary>
    /// Method sends user to next state, and creates a new trial to begin marking on a new cancellation task
    /// </summary>
    private void NextTrial()
    {
        // A new assessment row only starts if more than one second is left on longTimer; otherwise
        // the run is left to end from the timer side.
        if (longTimer.GetRemainingTime() > 1f)
        {
            d2stateMachine.ActivateTriggerImmediate(D2StateEnums.StateTrigger.NextTrial);
        }
    }
    
    /// <summary>
    /// Method is called when the next button is indeed clicked. Logs the next button click
    /// </summary>
    protected void NextButtonClick()
    {
        // Code 8 marks a NEXT press and code 9 a TIMEOUT in the action log. The -1 values fill
        // fields that do not apply to these events.
        eventLog.LogD2Action(d2stateMachine.CurrentState.Name, 8, row, -1, -1,
            -1.0, "NEXT", false,
            Epoch.Time);
        Next();
    }
    
    /// <summary>
    /// Method is called when the next button is clicked by default in the case that no next button click occurs. 
    /// Logs the next button click automatically
    /// </summary>
    protected void NextTimeOut()
    {
        eventLog.LogD2Action(d2stateMachine.CurrentState.Name, 9, row, -1, -1,
            -1.0, "TIMEOUT", false, Epoch.Time);
        Next();
    }

    /// <summary>
    /// Called on a next button press. Updates the next step once the cancellation task is complete.
    /// </summary>
    protected void Next()
    {
        if (InPracticeState)
        {
            D2Button target = FindNextTarget();
            
            // In practice the next button is refused while a target is still unmarked. The refusal
            // counts as a row error and the tapper points at the missed target.
            if (target != null)
            {
                rowErrors++;
                var text = practiceMessage.GetComponent<Text>();
                switch (CurrentStimulusType)
                {
                    case StimulusType.Dog:
                        text.text = "Select all of your dogs before you continue!";
                        break;
                    case StimulusType.Monkey:
                        text.text = "Select all of your monkeys before you continue!";
                        break;
                    case StimulusType.Mixed:
                        text.text = "Select all of your dogs and monkeys before you continue!";
                        break;
                    case StimulusType.Letter:
                        text.text = "Select all d letters with two marks before you continue!";
                        break;
                    default:
                        Debug.Log(
                            $"Unexpected CurrentStimulusType, {CurrentStimulusType}");
                        break;
                }
                practiceMessage.gameObject.SetActive(true);
                ScreenTapObject(FindNextTarget().gameObject);
            }
            else
            {
                practiceMessage.SetActive(false);
                Destroy(tempTapper);
                tapperActive = false;
                ClearD2Buttons();
                // The one-second blank screen comes before the practice decision, so the buttons
                // are cleared before any state change builds the next row.
                screenBlankTimer.StartTimer(1.0f, HandlePracticeNextClick);
            }
        }
        else
        {
            // Rows are scored and logged here only in the mixed, letter, and monkeys-only monkey
            // assessments. Other assessments are not counted in perfectMainAssessmentRows.
            if (CurrentState.Name == mixedAssessmentStateName ||
                CurrentState.Name == letterAssessmentStateName ||
                (CurrentState.Name == monkeyAssessmentStateName &&
                 stimSet == StimSet.MonkeysOnly))
            {
                if (CurrentRowPerfect())
                {
                    perfectMainAssessmentRows++;
                    lastRowPerfect = true;
                }
                LogRow();
            }
            // In the mixed and letter assessments the perfect-row flag is reset after each row, so
            // it only ever describes the most recent row there.
            if (lastRowPerfect)
            {
                if (d2stateMachine.CurrentState.Name == mixedAssessmentStateName ||
                    d2stateMachine.CurrentState.Name == letterAssessmentStateName)
                {
                    lastRowPerfect = false;
                }
            }
            practiceMessage.SetActive(false);
            Destroy(tempTapper);
            tapperActive = false;
            ClearD2Buttons();
            screenBlankTimer.StartTimer(1.0f, NextTrial);
        }
    }

    /// <summary>
    /// At the end of all task activities, method is called to send user torwards the end of the game and post-game results
    /// </summary>
    private void EndAssessment()
    {
        longTimer.KillTimer();
        longTimer.gameObject.SetActive(false);
        // If shortTimer is still running, the state change waits for it to finish plus 0.5
        // seconds, so the feedback it is timing is not cut off.
        if (shortTimer.GetRemainingTime() > 0)
        {
            endBufferTimer.StartTimer(shortTimer.GetRemainingTime() + 0.5f, NextState);
        }
        else
        {
            NextState();
        }

        void NextState()
        {
            d2stateMachine.ActivateTriggerImmediate(D2StateEnums.StateTrigger.NextState);
        }
    }

    /// <summary>
    /// Method calls for the smiley face to be shown if the data that was collected by the player indicates that they had a good enough
    /// score to receive a smiley face as feedback.
    /// </summary>
    private void BuildSmiley()
    {
        foreach (Transform child in statsTextArea.transform)
        {
            Destroy(child.gameObject);
        }
        statsTitleField.text = "";
        GameObject[] textAreas = {new GameObject("Picture")};
        var picture = textAreas[0].AddComponent<HorizontalLayoutGroup>();
        // The face is drawn at twice StimulusSize in both width and height so it stands out from
        // the glyphs.
        CreateImageRow(picture, 2 * StimulusSize, 2 * StimulusSize, new []{smileyFace.sprite}, TextAnchor.MiddleCenter, "default");
        
        for (int i = 0; i < textAreas.Length; i++)
        {
            textAreas[i].transform.SetParent(statsTextArea.transform);
            textAreas[i].transform.localScale = Vector3.one;
        }
        playButton.gameObject.SetActive(false);
        statsPanel.gameObject.SetActive(true);
        // The feedback stays on screen for 2 seconds and then calls Play to move on by itself,
        // which is why the play button is hidden.
        shortTimer.StartTimer(2.0f, Play);
    }

    /// <summary>
    /// Method calls for the sad face to be shown if the data that was collected by the player indicates that they did not get a good enough
    /// score to receive a smiley face as feedback.
    /// </summary>
    private void BuildSad()
    {
        foreach (Transform child in statsTextArea.transform)
        {
            Destroy(child.gameObject);
        }
        statsTitleField.text = "";
        GameObject[] textAreas = {new GameObject("Picture")};
        var picture = textAreas[0].AddComponent<HorizontalLayoutGroup>();
        CreateImageRow(picture, 2 * StimulusSize, 2 * StimulusSize, new []{sadFace.sprite}, TextAnchor.MiddleCenter, "default");

        for (int i = 0; i < textAreas.Length; i++)
        {
            textAreas[i].transform.SetParent(statsTextArea.transform);
            textAreas[i].transform.localScale = Vector3.one;
        }
        playButton.gameObject.SetActive(false);
        statsPanel.gameObject.SetActive(true);
        shortTimer.StartTimer(2.0f, Play);
    }
    
    /// <summary>
    /// Instantiates a button to display the message given in the parameter. This button will be locate below last row of items. The button will be
    /// destroyed when user clicks on it, and the tutorial, practice, or assessment will begin.
    /// </summary>
    /// <param name="textAreas">text to be displayed</param>
    /// <param name="positionNumber">Number of the coordinate you would like to position this button at </param>
    private IEnumerator AddClickableInstructionButton(GameObject[] textAreas, int positionNumber)
    {
        yield return new WaitForEndOfFrame();
        // The button is placed relative to a child of textAreas[2], so textAreas must hold at
        // least three entries and positionNumber must be a valid child index. The wait until the
        // end of the frame lets the layout settle before its position is read.
        Vector3 position = textAreas[2].GetComponentsInChildren<RectTransform>()[positionNumber].position;
        Button instructionButton = Instantiate(clickableInstructionButton, canvas.transform);
        if (stimSet != StimSet.Letters)
        {
            position = new Vector3(position.x, position.y, position.z);
        }
        else
        {
            // For letters the button is shifted 800 units right of the anchor; for other sets it
            // stays at the anchor position.
            position = new Vector3(position.x + 800, position.y, position.z);
        }
        instructionButton.transform.position = position;
        instructionButton.onClick.AddListener(ClickableInstructionButtonClick);
        currentInstructionButton = instructionButton;
    }

    /// <summary>
    /// Method is called when user clicks on the instruction button. This allows the user to skip through the instructional mode
    /// when they want to, but only click on it once and not three times if three b/w states in between.
    /// </summary>
    private void ClickableInstructionButtonClick()
    {
        Play();
    }

    /// <summary>
    /// Method sets the game mode based on the glyph prefabs that are passed in for result calculations.
    /// </summary>
    /// <param name="gameMode">Passed in glyph prefabs to determine game mode</param>
    private void SetGameModes(StimSet gameMode = StimSet.Letters)
    {
        stimSet = gameMode;
    }

    /// <summary>
    /// Method screen taps an object that has been passed in.
    /// </summary>
    /// <param name="objectOfInterest">Object to be screen tapped</param>
    private void ScreenTapObject(GameObject objectOfInterest)
    {
        // Only one tapper exists at a time; tapperActive must be reset wherever tempTapper is
        // destroyed, or no new hints appear.
        if (!tapperActive)
        {
            // The tapper sits 1.2 object-heights below the object, scaled against a 1536-pixel
            // reference height. For example, on a 768-pixel screen the factor is 0.5, so a
            // 100-unit-tall button gets a 60-pixel offset.
            float screenScaleFactor = Screen.height / INTENDED_SCREEN_HEIGHT;
            RectTransform objectRect = objectOfInterest.GetComponent<RectTransform>();
            tapperActive = true;
            var targetPos = new Vector3(objectRect.position.x, objectRect.position.y - (1.2f * objectRect.rect.height * screenScaleFactor),
                objectRect.position.z);

            tempTapper = Instantiate(floatingScreenTapper);
            tempTapper.GetComponent<RectTransform>().anchoredPosition = objectRect.anchoredPosition;
            tempTapper.GetComponent<RectTransform>().SetPositionAndRotation(targetPos, objectRect.rotation);
            tempTapper.transform.SetParent(overlayPanel.transform);
            tempTapper.transform.localScale = Vector3.one;
            // The tapper must not take raycasts, or it would block taps on the glyph it points at.
            tempTapper.GetComponent<Image>().raycastTarget = false;
            tempTapper.SetActive(true);
        }
    }
    
    public void ClearD2Buttons()
    {
        D2Buttons.Clear();
        // highlightedLetters is emptied along with the rows, so no stale glyph references remain
        // once the objects are destroyed.
        highlightedLetters.Clear();
        // Move the next button out first to avoid actually destroying the game object and to avoid timers with destroyed Unity handles.
        nextButton.transform.SetParent(null, false);
        foreach (Transform child in assessmentPanel.transform)
        {
            Destroy(child.gameObject);
        }
    }
}
