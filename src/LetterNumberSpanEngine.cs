using UnityEngine;

/// <summary>
/// Walks the letter-number span task through its stages, each introduced by the stats panel. The
/// letter-number trials are not part of this code, so a stage's screen hands straight on to the
/// next, and the results count nothing.
/// </summary>
public class LetterNumberSpanEngine : MonoBehaviour
{
    public enum Stage { TaskIntroduction, Practice, Calibration, Assessment }

    [SerializeField] private LetterNumberSpanStats stats;
    [SerializeField] private AssessmentFullnessMode.Mode mode = AssessmentFullnessMode.Mode.Full;
    [SerializeField] private bool shuffleTest = false;

    private Stage stage;
    private bool showingResults;

    public bool ShuffleTest => shuffleTest;

    public AssessmentFullnessMode.Mode GetMode() => mode;

    private void Start()
    {
        stats.ApplyConfiguration();
        ShowStage(Stage.TaskIntroduction);
    }

    /// <summary>
    /// The panel's screen is done: show the next stage's screen, the results after the assessment,
    /// and after the results ("Replay Full") the introduction of a full run.
    /// </summary>
    public void Play()
    {
        if (showingResults)
        {
            mode = AssessmentFullnessMode.Mode.Full;
            ShowStage(Stage.TaskIntroduction);
        }
        else if (stage == Stage.Assessment)
        {
            showingResults = true;
            stats.DisplayStats(0, 0, 0);
        }
        else
        {
            ShowStage(stage + 1);
        }
    }

    private void ShowStage(Stage next)
    {
        stage = next;
        showingResults = false;
        stats.DisplayInstructions(stage, false);
    }
}
