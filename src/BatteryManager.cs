using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs the battery of assessments: the stage it has reached and whether it was aborted.
/// </summary>
public static class BatteryManager
{
    private static readonly Dictionary<string, IBatteryStageConfiguration> configurations = new Dictionary<string, IBatteryStageConfiguration>();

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

    /// <summary>
    /// The configuration of the stage that T names; the first request makes it, with the defaults
    /// from its attributes.
    /// </summary>
    public static T GetConfiguration<T>() where T : IBatteryStageConfiguration, new()
    {
        var made = new T();
        if (!configurations.TryGetValue(made.BatteryStageName, out IBatteryStageConfiguration configuration))
        {
            configurations[made.BatteryStageName] = configuration = made;
        }
        return (T)configuration;
    }
}
