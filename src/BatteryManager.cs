using UnityEngine;

/// <summary>
/// Runs the battery of assessments: the stage it has reached and whether it was aborted.
/// </summary>
public static class BatteryManager
{
    public static int CurrentStage { get; private set; }

    public static bool Aborted { get; private set; }

    public static void AbortBattery()
    {
        Aborted = true;
        Debug.Log($"Battery aborted at stage {CurrentStage}");
    }

    public static void AdvanceBatteryStage()
    {
        CurrentStage++;
        Debug.Log($"Battery advanced to stage {CurrentStage}");
    }
}
