/*
 * Defines the D2 task's flow of states and what each one puts on screen. ConstructStateMachine
 * wires a title and an init state, an animals or letters explanation chosen by the Letters bool,
 * and, for each stimulus type, a chain from instructions through practice (with a sad state and
 * remedial instructions on the Remedial trigger) to pre-assessment instructions, assessment and a
 * closing smiley. Practice and assessment take NextTrial back to themselves, and their entry
 * methods call StartRow to build a fresh row. Assessment rows run under a per-row timer and a
 * whole-run timer. LogRow adds each scored row to running totals that InitStateEnter zeroes, and
 * ApplyConfiguration fills the timing and size fields, which hold zero until it has run.
 */
using System.Collections;
using System.Collections.Generic;
using BGC.Parameters;
using BGC.StateMachine;
using BGC.Utility;
using Stimuli;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using D2Stim = D2StimulusSet.D2Stim;

/// <summary>
/// The states of the D2 task and what each of them puts on screen, the rows it builds and scores,
/// and the task's configuration.
/// </summary>
public partial class D2Engine
{
    /// <value>
    /// The glyph under each pointer, by pointer id
    /// </value>
    private readonly Dictionary<int, GameObject> highlightedLetters = new Dictionary<int, GameObject>();
    /// <summary>
    /// Font size of every text area ShowInstructions creates, copied from the configuration by
    /// ApplyConfiguration.
    /// </summary>
    private int instructionsFontSize;
    /// <summary>
    /// Seconds each assessment row gets on shortTimer before RowTimeOut fires.
    /// </summary>
    private float timePerRow;
    /// <summary>
    /// The longTimer duration for an assessment that is not the last of its branch, that is dogs or
    /// monkeys in a full animals run.
    /// </summary>
    private float singleAssessmentTimeLimit;

    /// <summary>
    /// Read from the configuration on each use rather than cached, and used as both width and
    /// height of each glyph and example image; the configuration must be set before the first row
    /// or example is built.
    /// </summary>
    private float StimulusSize => (float)configuration.StimulusSize;

    /// <summary>
    /// Builds the states in the order of the remarks: title, init, the explanation, then for each
    /// stimulus type its instructions, practice (with its remedial round), pre-assessment
    /// instructions and assessment, each followed by its smiley, and done.
    /// </summary>
    private StateMachine<D2StateEnums.StateBool, D2StateEnums.StateTrigger> ConstructStateMachine()
    {
        // Built with stateMachineVerbosity; states and transitions are added below before it is
        // returned.
        var sm = new StateMachine<D2StateEnums.StateBool, D2StateEnums.StateTrigger>(stateMachineVerbosity);

        State titleState = new UpdatingLambdaState(titleStateName, TitleStateEnter);
        State initState = new UpdatingLambdaState(initStateName, InitStateEnter);
        // Both explanation states show the play button and no example row, unlike the per-type
        // instructions.
        State explanationState = new UpdatingLambdaState(explanationStateName, () => ShowInstructions("Find The Animals", true, null,
            "In this game you will see one row of animals at a time. Find the animals that match the example and tap them, from left to right. Then press Next."));
        State letterExplanationState = new UpdatingLambdaState(letterExplanationStateName, () => ShowInstructions("Find The Letters", true, null,
            "In this game you will see one row of letters at a time. Find every letter d with two marks and tap it, from left to right. Then press Next."));
        State doneState = new UpdatingLambdaState(doneStateName, DoneStateEnter);

        (State dogFirst, State dogLast) = AddStimulusStates(sm, StimulusType.Dog, dogInstructionStateName, dogRemedialInstructionStateName,
            dogPracticeStateName, smileyDogStateName, sadDogStateName, dogPreAssessmentInstructionStateName, dogAssessmentStateName, smileyDogState2Name);
        (State monkeyFirst, State monkeyLast) = AddStimulusStates(sm, StimulusType.Monkey, monkeyInstructionStateName, monkeyRemedialInstructionStateName,
            monkeyPracticeStateName, smileymonkeyStateName, sadmonkeyStateName, monkeyPreAssessmentInstructionStateName, monkeyAssessmentStateName, smileyMonkeyState2Name);
        (State mixedFirst, State mixedLast) = AddStimulusStates(sm, StimulusType.Mixed, mixedInstructionStateName, mixedRemedialInstructionStateName,
            mixedPracticeStateName, smileyMixedStateName, sadMixedStateName, mixedPreAssessmentInstructionStateName, mixedAssessmentStateName, smileyMixedState2Name);
        (State letterFirst, State letterLast) = AddStimulusStates(sm, StimulusType.Letter, letterInstructionStateName, letterRemedialInstructionStateName,
            letterPracticeStateName, smileyLetterStateName, sadLetterStateName, letterPreAssessmentInstructionStateName, letterAssessmentStateName, smileyLetterState2Name);

        // Title is the entry state; the others are only reached through the transitions below.
        sm.AddEntryState(titleState);
        foreach (State state in new[] { initState, explanationState, letterExplanationState, doneState })
        {
            sm.AddState(state);
        }

        // Most moves in the task share this NextState condition, so one trigger advances whichever
        // state is current.
        TransitionCondition next = sm.CreateTriggerCondition(D2StateEnums.StateTrigger.NextState);
        TransitionCondition nextMonkeysOnly = sm.CreateTriggerCondition(D2StateEnums.StateTrigger.NextMonkeysOnlyState);
        sm.AddTransition(titleState, initState, next);
        // The two init transitions differ only by the Letters bool, which InitStateEnter sets
        // before it fires NextState; animals take the first, letters the second.
        sm.AddTransition(initState, explanationState, next, sm.CreateBoolCondition(D2StateEnums.StateBool.Letters, false));
        sm.AddTransition(initState, letterExplanationState, next, sm.CreateBoolCondition(D2StateEnums.StateBool.Letters, true));

        // Animals: dogs, then monkeys, then mixed. Monkeys only: from the explanation straight to
        // the monkeys, and from their last smiley to done.
        sm.AddTransition(explanationState, dogFirst, next);
        // NextMonkeysOnlyState leaves the explanation for the monkeys' instructions, skipping the
        // whole dog block.
        sm.AddTransition(explanationState, monkeyFirst, nextMonkeysOnly);
        sm.AddTransition(dogLast, monkeyFirst, next);
        sm.AddTransition(monkeyLast, mixedFirst, next);
        sm.AddTransition(monkeyLast, doneState, nextMonkeysOnly);
        sm.AddTransition(mixedLast, doneState, next);

        // The letters branch has a single stimulus type, so its last smiley leads straight to
        // done.
        sm.AddTransition(letterExplanationState, letterFirst, next);
        sm.AddTransition(letterLast, doneState, next);

        return sm;
    }

    /// <summary>
    /// The states of one stimulus type, from its instructions to the smiley after its assessment.
    /// </summary>
    private (State, State) AddStimulusStates(StateMachine<D2StateEnums.StateBool, D2StateEnums.StateTrigger> sm, StimulusType type,
        string instructionName, string remedialInstructionName, string practiceName, string smileyName, string sadName,
        string preAssessmentInstructionName, string assessmentName, string smiley2Name)
    {
        // The first instructions of a type have no prefix; the remedial state reuses the same
        // method with a prefix, so both show the same text, example and tutorial.
        State instructionState = new UpdatingLambdaState(instructionName, () => InstructionStateEnter(type, ""));
        State remedialInstructionState = new UpdatingLambdaState(remedialInstructionName,
            () => InstructionStateEnter(type, "Let's practice that once more. "));
        // Practice, smiley and sad states are built per type so that each type's chain keeps its
        // own transitions even where they share an entry method.
        State practiceState = new UpdatingLambdaState(practiceName, PracticeStateEnter);
        // The smiley after practice and the one after the assessment share BuildSmiley but are
        // separate states, since one leads to the pre-assessment instructions and the other out of
        // the type.
        State smileyState = new UpdatingLambdaState(smileyName, BuildSmiley);
        State sadState = new UpdatingLambdaState(sadName, BuildSad);
        State preAssessmentInstructionState = new UpdatingLambdaState(preAssessmentInstructionName, () => PreAssessmentInstructionStateEnter(type));
        State assessmentState = new UpdatingLambdaState(assessmentName, () => AssessmentStateEnter(type));
        State smiley2State = new UpdatingLambdaState(smiley2Name, BuildSmiley);
        foreach (State state in new[] { instructionState, remedialInstructionState, practiceState, smileyState, sadState,
            preAssessmentInstructionState, assessmentState, smiley2State })
        {
            sm.AddState(state);
        }

        // Conditions are made on the machine passed in, so every type's states join the same
        // machine that ConstructStateMachine returns.
        TransitionCondition next = sm.CreateTriggerCondition(D2StateEnums.StateTrigger.NextState);
        TransitionCondition nextTrial = sm.CreateTriggerCondition(D2StateEnums.StateTrigger.NextTrial);
        sm.AddTransition(instructionState, practiceState, next);
        // NextTrial keeps practice on itself for another row; the same holds for the assessment
        // below.
        sm.AddTransition(practiceState, practiceState, nextTrial);
        // The remedial loop runs practice, then sad, then remedial instructions, then practice
        // again, as many times as Remedial is fired.
        sm.AddTransition(practiceState, sadState, sm.CreateTriggerCondition(D2StateEnums.StateTrigger.Remedial));
        sm.AddTransition(sadState, remedialInstructionState, next);
        sm.AddTransition(remedialInstructionState, practiceState, next);
        sm.AddTransition(practiceState, smileyState, next);
        sm.AddTransition(smileyState, preAssessmentInstructionState, next);
        sm.AddTransition(preAssessmentInstructionState, assessmentState, next);
        sm.AddTransition(assessmentState, assessmentState, nextTrial);
        // NextState ends the assessment at the second smiley, the last state of the type.
        sm.AddTransition(assessmentState, smiley2State, next);

        // First and last states are returned so ConstructStateMachine can chain this type after
        // the explanation or the previous type.
        return (instructionState, smiley2State);
    }

    #region States

    private void TitleStateEnter()
    {
        // A fresh list for the rows; StartRow clears and refills it, and RowTimeOut and LogRow
        // read it.
        D2Buttons = new List<List<D2Button>>();
    }

    /// <summary>
    /// Starts the task's counts afresh and takes the branch of the stimulus set.
    /// </summary>
    private void InitStateEnter()
    {
        // The main assessment totals and row counts start at zero here, once per run of the task,
        // and LogRow only adds to them afterwards.
        mainAssessmentHits = 0;
        mainAssessmentMisses = 0;
        mainAssessmentFalseAlarms = 0;
        mainAssessmentCorrectRejections = 0;
        perfectMainAssessmentRows = 0;
        totalMainAssessmentRows = 0;
        dogsPracticeDone = false;
        monkeysPracticeDone = false;
        mixedPracticeDone = false;
        letterPracticeDone = false;
        remedial = false;
        // The Letters bool must be set before NextState fires, because init's outgoing transitions
        // are chosen by it.
        d2stateMachine.SetBool(D2StateEnums.StateBool.Letters, stimSet == StimSet.Letters);
        // Fired from inside init's own entry, so init passes straight on to an explanation once
        // the bool is set.
        d2stateMachine.ActivateTriggerImmediate(D2StateEnums.StateTrigger.NextState);
    }

    /// <summary>
    /// The instructions of a stimulus type, or of its remedial round: the text, an example row and
    /// the tutorial, after which the instruction button starts the practice.
    /// </summary>
    private void InstructionStateEnter(StimulusType type, string prefix)
    {
        // StartRow hands CurrentStimulusType to the trial builder, so the practice rows match
        // these instructions.
        CurrentStimulusType = type;
        // trialNumber rises as each practice row starts, so it is 0 on the block's first row.
        trialNumber = -1;
        // Reset here as well as in the first instructions, so a remedial round counts its
        // imperfect rows from zero again.
        imperfectRows = 0;
        // Zero here makes StartRow's increment number the first practice row 1.
        row = 0;
        // The returned text areas, with the example row last, go on to the coroutine that adds the
        // instruction button.
        GameObject[] textAreas = ShowInstructions(TypeTitle(type), false, ExampleRow(type),
            prefix + $"Tap every {TypeNoun(type)} that looks like the first one below, from left to right. Then press Next.",
            $"Watch how it is done, then tap the first {TypeNoun(type)} to start.");
        // The tutorial clip's length decides how long the button waits, so a longer clip delays
        // the start of practice.
        AnimationClip tutorial = Tutorial(type);
        tutorialTapAnim.PlayAnimation(tutorial);
        StartCoroutine(AddInstructionButtonAfter(tutorial.length, textAreas));
    }

    private void PracticeStateEnter()
    {
        InPracticeState = true;
        // Starting from the -1 set by the instructions, the first entry gives 0, the next
        // NextTrial 1, and so on.
        trialNumber++;
        StartRow();
    }

    private void PreAssessmentInstructionStateEnter(StimulusType type)
    {
        CurrentStimulusType = type;
        // Zeroed again so the assessment numbers its rows from 1, separately from the practice
        // rows.
        row = 0;
        ShowInstructions(TypeTitle(type), true, null,
            $"Now it counts. Tap every {TypeNoun(type)} like the example, from left to right, as quickly as you can. Each row has a time limit.");
    }

    /// <summary>
    /// Each row runs for timePerRow; the first row of the assessment starts longTimer for the
    /// whole run.
    /// </summary>
    private void AssessmentStateEnter(StimulusType type)
    {
        // Marks the rows built from here on as assessment rows, not practice.
        InPracticeState = false;
        StartRow();
        // Each assessment row, including each re-entry on NextTrial, restarts shortTimer for
        // timePerRow seconds.
        shortTimer.StartTimer(timePerRow, RowTimeOut);
        // longTimer is only started when it has no time left, so later rows of the same assessment
        // leave the running timer alone.
        if (longTimer.GetRemainingTime() <= 0f)
        {
            // Mixed, letters and monkeys-only are the last assessment of their branch and get the
            // full limit; with the defaults a dog assessment in a full animals run has 60 s and
            // the mixed one 120 s.
            bool main = type == StimulusType.Mixed || type == StimulusType.Letter || stimSet == StimSet.MonkeysOnly;
            longTimer.gameObject.SetActive(true);
            // When longTimer runs out, EndAssessment is called whichever row is on screen.
            longTimer.StartTimer(main ? fullAssessmentTimeLimit : singleAssessmentTimeLimit, EndAssessment);
        }
    }

    private void DoneStateEnter()
    {
        // FinishTask runs before the final screen is drawn.
        FinishTask();
        ShowInstructions("All Done", false, null, "You have finished this task. Well done!");
        // The menu button is relabelled Continue and is the way out of the last screen.
        menuButton.gameObject.SetActive(true);
        menuButton.GetComponentInChildren<TMP_Text>().text = "Continue";
    }

    #endregion

    /// <summary>
    /// Builds the next row through the trial builder, with its Next button at the end, and starts
    /// afresh what is counted per row.
    /// </summary>
    private void StartRow()
    {
        // Row numbers rise by one per call and are reset to zero by the instruction states.
        row++;
        rowErrors = 0;
        // -1 in these fields means no glyph has been tapped yet in this row.
        lastGlyph = -1;
        previousGlyph = -1;
        lastMarked = false;
        lastSelectionPosition = -1;
        // D2Button.ToggleState subtracts this from the tap time, so the first tap's reaction time
        // counts from the row's start and later ones from the previous tap.
        lastSelectionTimeorStartOfRow = Epoch.Time;
        // Only one row is kept, at index 0, which LogRow and RowTimeOut rely on.
        D2Buttons.Clear();
        D2Buttons.Add(trialBuilder.BuildRow(this, cancellationButton, assessmentPanel.transform, CurrentStimulusType, row, StimulusSize));
        // Unity's SetParent moves the button to the last child, so Next follows the row's glyphs;
        // passing false keeps its local layout values.
        nextButton.transform.SetParent(assessmentPanel.transform, false);
        assessmentPanel.SetActive(true);
    }

    /// <summary>
    /// Times out the row on screen; a row already ended with Next has nothing left to time out.
    /// </summary>
    private void RowTimeOut()
    {
        if (D2Buttons.Count > 0)
        {
            NextTimeOut();
        }
    }

    /// <summary>
    /// Adds the row's hits, misses, false alarms and correct rejections to the main assessment's
    /// counts, and writes the row to the trial log.
    /// </summary>
    private void LogRow()
    {
        // Each glyph falls in exactly one of the four counts. Example: 12 glyphs with 4 targets, 3
        // of them marked, and 1 distractor marked give 3 hits, 1 miss, 1 false alarm and 7 correct
        // rejections, summing to 12.
        int hits = 0, misses = 0, falseAlarms = 0, correctRejections = 0;
        foreach (D2Button glyph in D2Buttons[0])
        {
            bool marked = glyph.GetState() == D2Button.State.Marked;
            if (glyph.IsTarget())
            {
                if (marked) { hits++; } else { misses++; }
            }
            else
            {
                if (marked) { falseAlarms++; } else { correctRejections++; }
            }
        }
        // The row's counts are added to the running totals and the row total rises by one on every
        // call.
        mainAssessmentHits += hits;
        mainAssessmentMisses += misses;
        mainAssessmentFalseAlarms += falseAlarms;
        mainAssessmentCorrectRejections += correctRejections;
        totalMainAssessmentRows++;
        // The items column is the row's length, so the four counts in the line always add up to
        // it.
        trialLog.LogD2Trial(CurrentState.Name, row, D2Buttons[0].Count, hits, misses, falseAlarms, correctRejections,
            CurrentRowPerfect(), Epoch.Time);
    }

    /// <summary>
    /// Fills the stats panel: the title, a text area for each text, then an example row when there
    /// are sprites for one.
    /// </summary>
    private GameObject[] ShowInstructions(string title, bool showPlayButton, Sprite[] example, params string[] texts)
    {
        // Unity's Destroy takes effect at the end of the frame, so the old children are gone by
        // the next frame rather than at once.
        foreach (Transform child in statsTextArea.transform)
        {
            Destroy(child.gameObject);
        }
        statsTitleField.text = title;
        var textAreas = new List<GameObject>();
        foreach (string text in texts)
        {
            // Each text gets its own GameObject with a Text component in textFont at the
            // configured size.
            Text textArea = new GameObject("Text").AddComponent<Text>();
            textArea.text = text;
            textArea.font = textFont;
            textArea.fontSize = instructionsFontSize;
            textAreas.Add(textArea.gameObject);
        }
        // Explanation, pre-assessment and done screens pass null and get text only.
        if (example != null)
        {
            var exampleRow = new GameObject("Example").AddComponent<HorizontalLayoutGroup>();
            // Example images are square, StimulusSize on each side, centred in the row.
            CreateImageRow(exampleRow, StimulusSize, StimulusSize, example, TextAnchor.MiddleCenter, "Sample");
            textAreas.Add(exampleRow.gameObject);
        }
        foreach (GameObject textArea in textAreas)
        {
            // SetParent keeps world scale by default, so local scale is reset to one to undo the
            // panel's scaling.
            textArea.transform.SetParent(statsTextArea.transform);
            textArea.transform.localScale = Vector3.one;
        }
        // The play button shows only where the caller asks for it; the per-type instructions hide
        // it and use the tutorial instead.
        playButton.gameObject.SetActive(showPlayButton);
        statsPanel.SetActive(true);
        // Order is that of the texts passed in, then the example row when there is one.
        return textAreas.ToArray();
    }

    /// <summary>
    /// An image for each sprite, side by side in the row.
    /// </summary>
    private void CreateImageRow(HorizontalLayoutGroup imageRow, float width, float height, Sprite[] sprites, TextAnchor alignment, string imageName)
    {
        // The row's layout group places the images side by side with the given alignment.
        imageRow.childAlignment = alignment;
        foreach (Sprite sprite in sprites)
        {
            Image image = new GameObject(imageName).AddComponent<Image>();
            image.sprite = sprite;
            // Every image gets the same width and height, whatever its sprite's own size.
            image.GetComponent<RectTransform>().sizeDelta = new Vector2(width, height);
            // Parenting with false keeps the size set above as local values.
            image.transform.SetParent(imageRow.transform, false);
        }
    }

    /// <summary>
    /// Once the tutorial has played, the instruction button appears on the example's first glyph.
    /// </summary>
    private IEnumerator AddInstructionButtonAfter(float tutorialTime, GameObject[] textAreas)
    {
        // WaitForSeconds uses scaled time, so the wait follows the tutorial clip's length in
        // seconds.
        yield return new WaitForSeconds(tutorialTime);
        StartCoroutine(AddClickableInstructionButton(textAreas, 1));
    }

    /// <summary>
    /// Any type other than Dog, Monkey and Mixed falls through to the letters, in this and the two
    /// helpers below.
    /// </summary>
    private string TypeTitle(StimulusType type) =>
        type == StimulusType.Dog ? "Dogs" : type == StimulusType.Monkey ? "Monkeys" : type == StimulusType.Mixed ? "Dogs And Monkeys" : "Letters";

    private string TypeNoun(StimulusType type) =>
        type == StimulusType.Dog ? "dog" : type == StimulusType.Monkey ? "monkey" : type == StimulusType.Mixed ? "dog or monkey" : "d with two marks";

    private AnimationClip Tutorial(StimulusType type) =>
        type == StimulusType.Dog ? dogTutorial : type == StimulusType.Monkey ? monkeyTutorial : type == StimulusType.Mixed ? mixedTutorial : letterTutorial;

    /// <summary>
    /// Each example has four sprites; the dog and monkey examples show a target, a distractor, the
    /// target again and another distractor.
    /// </summary>
    private Sprite[] ExampleRow(StimulusType type)
    {
        switch (type)
        {
            case StimulusType.Dog:
                return new[] { DogTarget, DogDistractor1, DogTarget, DogDistractor2 };
            case StimulusType.Monkey:
                return new[] { MonkeyTarget, MonkeyDistractor1, MonkeyTarget, MonkeyDistractor2 };
            case StimulusType.Mixed:
                return new[] { DogTarget, MonkeyTarget, DogDistractor1, MonkeyDistractor1 };
            default:
                // Letter sprites come from d2StimSpritePairs, while the animal ones come from
                // fields, so that map must be filled before letter instructions are shown.
                return new[] { d2StimSpritePairs[D2Stim.LetterTarget], d2StimSpritePairs[D2Stim.LetterDistractor1],
                    d2StimSpritePairs[D2Stim.LetterTarget], d2StimSpritePairs[D2Stim.LetterDistractor2] };
        }
    }

    /// <summary>
    /// Takes the times, sizes and practice messages from the battery's D2 configuration.
    /// </summary>
    private void ApplyConfiguration()
    {
        // The battery keeps one instance per stage name, so this reads the same object the
        // settings edit, created with the attribute defaults on first request.
        configuration = BatteryManager.GetConfiguration<ConfigurationOptions>();
        // Stored as doubles and cast to float for the timers; with the defaults each row gets 20
        // s.
        timePerRow = (float)configuration.TimePerRow;
        singleAssessmentTimeLimit = (float)configuration.SingleAssessmentTimeLimit;
        fullAssessmentTimeLimit = (float)configuration.FullAssessmentTimeLimit;
        instructionsFontSize = configuration.InstructionsFontSize;
    }

    public override void FocusAcquired()
    {
    }

    public override void FocusLost()
    {
    }

    /// <summary>
    /// Each display attribute is paired by its key with the DisplayInputField of the same key on a
    /// property below; the three time fields carry the unit s.
    /// </summary>
    [PropertyChoiceTitle("D2 Options", "D2Options")]
    [StringFieldDisplay("PracticeWrongDog", "Practice Wrong Dog", "You missed a dog. Tap the dogs in order, from left to right.")]
    [StringFieldDisplay("PracticeWrongMonkey", "Practice Wrong Monkey", "You missed a monkey. Tap the monkeys in order, from left to right.")]
    [StringFieldDisplay("PracticeWrongMixed", "Practice Wrong Mixed", "You missed one. Tap the dogs and monkeys in order, from left to right.")]
    [StringFieldDisplay("PracticeWrongLetter", "Practice Wrong Letter", "You missed a d with two marks. Tap them in order, from left to right.")]
    [StringFieldDisplay("PracticeDogsInstruction", "Practice Dogs Instruction", "That is not the right dog. Only tap the dogs that look like the example.")]
    [StringFieldDisplay("PracticeMonkeysInstruction", "Practice Monkeys Instruction", "That is not the right monkey. Only tap the monkeys that look like the example.")]
    [StringFieldDisplay("PracticeMixedInstruction", "Practice Mixed Instruction", "That is not one of them. Only tap the dogs and monkeys that look like the example.")]
    [StringFieldDisplay("PracticeLettersInstruction", "Practice Letters Instruction", "That is not a d with two marks. Only tap the letters d with two marks.")]
    [StringFieldDisplay("PracticeContinueInstruction", "Practice Continue Instruction", "Well done! Now press Next to continue.")]
    [DoubleFieldDisplay("TimePerRow", "Time Per Row", 20d, 1d, 600d, "s")]
    [DoubleFieldDisplay("SingleAssessmentTimeLimit", "Single Assessment Time Limit", 60d, 1d, 3600d, "s")]
    [DoubleFieldDisplay("FullAssessmentTimeLimit", "Full Assessment Time Limit", 120d, 1d, 3600d, "s")]
    [DoubleFieldDisplay("StimulusSize", "Stimulus Size", 120d, 10d, 1000d, "")]
    [IntFieldDisplay("InstructionsFontSize", "Instructions Font Size", 40, 8, 200, "")]
    public class ConfigurationOptions : CommonPropertyGroup, IBatteryStageConfiguration
    {
        // The key under which BatteryManager stores this configuration, so every request for
        // ConfigurationOptions returns the same instance.
        public string BatteryStageName => "D2";

        [DisplayInputField("PracticeWrongDog")]
        public string PracticeWrongDog { get; set; }

        [DisplayInputField("PracticeWrongMonkey")]
        public string PracticeWrongMonkey { get; set; }

        [DisplayInputField("PracticeWrongMixed")]
        public string PracticeWrongMixed { get; set; }

        [DisplayInputField("PracticeWrongLetter")]
        public string PracticeWrongLetter { get; set; }

        [DisplayInputField("PracticeDogsInstruction")]
        public string PracticeDogsInstruction { get; set; }

        [DisplayInputField("PracticeMonkeysInstruction")]
        public string PracticeMonkeysInstruction { get; set; }

        [DisplayInputField("PracticeMixedInstruction")]
        public string PracticeMixedInstruction { get; set; }

        [DisplayInputField("PracticeLettersInstruction")]
        public string PracticeLettersInstruction { get; set; }

        [DisplayInputField("PracticeContinueInstruction")]
        public string PracticeContinueInstruction { get; set; }

        [DisplayInputField("TimePerRow")]
        public double TimePerRow { get; set; }

        [DisplayInputField("SingleAssessmentTimeLimit")]
        public double SingleAssessmentTimeLimit { get; set; }

        [DisplayInputField("FullAssessmentTimeLimit")]
        public double FullAssessmentTimeLimit { get; set; }

        // Read through the StimulusSize property above for both glyphs and example images.
        [DisplayInputField("StimulusSize")]
        public double StimulusSize { get; set; }

        [DisplayInputField("InstructionsFontSize")]
        public int InstructionsFontSize { get; set; }
    }
}
