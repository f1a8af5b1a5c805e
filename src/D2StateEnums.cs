/// <summary>
/// The triggers and bools of the D2 state machine.
/// </summary>
public static class D2StateEnums
{
    public enum StateTrigger { NextState, NextMonkeysOnlyState, Remedial, NextTrial }

    /// <summary>
    /// Letters is set when the task runs the letters set, which takes its own branch after Init.
    /// </summary>
    public enum StateBool { Letters }
}
