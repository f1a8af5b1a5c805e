/*
 * Supplies the orientation delta, in degrees, through IOrientationDelta. NoOrientationDelta always
 * returns 0.0, and RovingOrientationDelta returns its randomized DoubleValue.
 */
using BGC.Parameters;

namespace Stimuli.PL.LandoltC
{
    #region Orientation Delta

    public class NoOrientationDelta : StimulusPropertyGroup, IOrientationDelta
    {
        double IOrientationDelta.GetOrientationDelta() => 0.0;
    }

    /// <summary>
    /// The starting values span -45 to 45 degrees around a centre of 0 with a radius of 45. All
    /// fields are limited to -180 to 180, except the radius, which starts its range at 0.
    /// </summary>
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.Trial, "GenFreq23")]
    [DoubleFieldDisplay("LowerBound", "Orientation Delta Lower Bound", -45d, -180d, 180d, "degrees")]
    [DoubleFieldDisplay("UpperBound", "Orientation Delta Upper Bound", 45d, -180d, 180d, "degrees")]
    [DoubleFieldDisplay("CentralValue", "Orientation Delta Central Value", 0d, -180d, 180d, "degrees")]
    [DoubleFieldDisplay("RovingRadius", "Orientation Delta Roving Radius", 45d, 0d, 180d, "degrees")]
    [DoubleFieldDisplay("RovingRadialFactor", "Orientation Delta Roving Radial Factor", 2d, 1d, 100000d, "")]
    public class RovingOrientationDelta : RandomizingDoubleProperty, IOrientationDelta
    {
        double IOrientationDelta.GetOrientationDelta() => DoubleValue;
    }

    #endregion
}
