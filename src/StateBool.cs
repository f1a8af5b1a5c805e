/// <summary>
/// The named bools of the rule switch state machine; its transitions all go by triggers, so it has
/// none.
/// </summary>
public enum StateBool { }
