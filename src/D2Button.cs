using BGC.Utility;
using Stimuli;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A glyph of a D2 row: its stimulus, its row and its position in the row, whether it is marked,
/// and the marks the participant sees on it.
/// </summary>
public class D2Button : MonoBehaviour
{
    public enum State { Unmarked, Marked }

    [SerializeField] private GameObject checkmark;
    [SerializeField] private Image feedback;
    [SerializeField] private GameObject highlight;
    [SerializeField] private Sprite correctSprite;
    [SerializeField] private Sprite errorSprite;
    [SerializeField] private Sprite targetSprite;

    private D2Engine engine;
    private State state = State.Unmarked;

    public D2StimulusSet.D2Stim Stimulus { get; private set; }
    public int Row { get; private set; }
    public int Position { get; private set; }

    /// <summary>
    /// The hover marker of the glyph under the pointer.
    /// </summary>
    public bool Highlighted
    {
        get => highlight.activeSelf;
        set => highlight.SetActive(value);
    }

    public void Initialize(D2Engine engine, D2StimulusSet.D2Stim stimulus, Sprite sprite, int row, int position)
    {
        this.engine = engine;
        Stimulus = stimulus;
        Row = row;
        Position = position;
        GetComponent<Image>().sprite = sprite;
    }

    public bool IsTarget() => Stimulus == D2StimulusSet.D2Stim.DogTarget ||
        Stimulus == D2StimulusSet.D2Stim.MonkeyTarget || Stimulus == D2StimulusSet.D2Stim.LetterTarget;

    public State GetState() => state;

    /// <summary>
    /// Marks or unmarks the glyph when the engine confirms the move, and logs the tap with the time
    /// since the last selection or the start of the row.
    /// </summary>
    public void ToggleState(D2ActionLog eventLog, D2Log trialLog, StimSet stimSet)
    {
        State next = state == State.Marked ? State.Unmarked : State.Marked;
        if (!engine.ConfirmCoordinate(Row, Position, next == State.Marked))
        {
            return;
        }
        state = next;
        double time = Epoch.Time;
        eventLog.LogD2Action(engine.CurrentState.Name, (int)state, Row, Position, (int)Stimulus,
            time - engine.lastSelectionTimeorStartOfRow, Stimulus.ToString(), IsTarget(), time);
        engine.lastSelectionPosition = Position;
        engine.lastSelectionTimeorStartOfRow = time;
    }

    public void ShowCheckmark(bool show) => checkmark.SetActive(show);

    /// <summary>
    /// Shows whether marking this glyph was right.
    /// </summary>
    public void ShowFeedback(bool show)
    {
        feedback.sprite = IsTarget() ? correctSprite : errorSprite;
        feedback.gameObject.SetActive(show);
    }

    /// <summary>
    /// Points the participant at this glyph as the one to mark next.
    /// </summary>
    public void SetTarget()
    {
        feedback.sprite = targetSprite;
        feedback.gameObject.SetActive(true);
    }

    /// <summary>
    /// 0 for the same glyph, 1 when this one comes after the other, -1 when before.
    /// </summary>
    public int CompareTo(D2Button other) => Row != other.Row ? Row.CompareTo(other.Row) : Position.CompareTo(other.Position);

    public int CompareToLastGlyph(int lastGlyph) => Position.CompareTo(lastGlyph);
}
