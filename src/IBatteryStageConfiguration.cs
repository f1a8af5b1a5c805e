/// <summary>
/// The settings of one stage of the battery, kept under the stage's name.
/// </summary>
public interface IBatteryStageConfiguration
{
    string BatteryStageName { get; }
}
