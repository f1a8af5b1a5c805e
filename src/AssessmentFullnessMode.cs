/// <summary>
/// How a battery stage runs.
/// </summary>
public static class AssessmentFullnessMode
{
    public enum Mode
    {
        Full,
        Short
    }
}
