/*
 * Checks the Landolt C task's settings both from the scene and in code. The scene test reads the
 * values the task hands out through the read command, swaps groups with select and draws again
 * with phase Task. The other tests build a LandoltCTask directly and call Choose and SetField,
 * whose bool result tells whether a type or a value was accepted. Roving groups are checked to
 * draw new values only when InitiatePhase is called with their own frequency.
 */
using System.Collections.Generic;
using System.Linq;
using BGC.Parameters;
using BGC.Parameters.Algorithms.FixedPresentation;
using Stimuli.PL;
using Stimuli.PL.LandoltC;
using Xunit;

public class LandoltCTaskTests : SceneTest
{
    /// <summary>
    /// Keeps the lines that hold ': ' as key and value pairs; a repeated key would make
    /// ToDictionary throw.
    /// </summary>
    private Dictionary<string, string> Read() => Run("read").Split('\n')
        .Where(l => l.Contains(": ")).Select(l => l.Split(": ")).ToDictionary(p => p[0], p => p[1].Trim());

    [Fact]
    public void TheTaskHandsOutItsDefaultsAndTheChosenGroupsValues()
    {
        Start("landoltc");
        Dictionary<string, string> values = Read();
        Assert.Equal("0.5", values["StimulusSize"]);
        Assert.Equal("1", values["StimulusColor"]);
        Assert.Equal("0.5", values["FixationDuration"]);
        Assert.Equal("Cross", values["FixationType"]);
        // The response must lie within 0 to 3, the same range checked further down for
        // ControlledQuadResponseScheme.
        Assert.InRange(int.Parse(values["GetResponse"]), 0, 3);

        // After roving size and randomized color are chosen, two phase starts are read: both sizes
        // must stay within 0.25 to 0.75 and differ from each other.
        Run("select StimulusSize RovingStimulusSize", "select StimulusColor RandomizedStimulusColor", "phase Task");
        Dictionary<string, string> first = Read();
        Run("phase Task");
        Dictionary<string, string> second = Read();
        Assert.InRange(double.Parse(first["StimulusSize"]), 0.25, 0.75);
        Assert.InRange(double.Parse(second["StimulusSize"]), 0.25, 0.75);
        Assert.NotEqual(first["StimulusSize"], second["StimulusSize"]);
        Assert.Contains(first["StimulusColor"], new[] { "-1", "1" });

        // Choosing the controlled size again gives back the 0.5 default.
        Run("select StimulusSize ControlledStimulusSize");
        Assert.Equal("0.5", Read()["StimulusSize"]);
        Assert.Contains("FixedStimulusContrast cannot be chosen for StimulusSize", Run("select StimulusSize FixedStimulusContrast"));
    }

    [Fact]
    public void TheSettingsRefuseValuesOutsideTheRangeTheChoicesOrTheType()
    {
        var task = new LandoltCTask();
        Assert.True(task.Choose(nameof(task.QuadResponseScheme), typeof(ControlledQuadResponseScheme)));
        var response = (ControlledQuadResponseScheme)task.QuadResponseScheme;
        // 9 lies outside 0 to 3 and is refused, while 2 is kept and read back through the task's
        // interface.
        Assert.False(response.SetField("BaseValue", "9"));
        Assert.True(response.SetField("BaseValue", "2"));
        Assert.Equal(2, ((ILandoltCTask)task).GetResponse);

        // A number that names no value of either enum is refused, while the name Point is
        // accepted.
        Assert.False(task.SetField("FixationType", "99"));
        Assert.False(task.SetField("ResponseType", "7"));
        Assert.True(task.SetField("FixationType", "Point"));
        Assert.Equal(FixationType.Point, task.FixationType);

        var contrast = (PropertyGroup)task.StimulusContrast;
        // 5 lies outside the contrast's range and abc is not a number, so the contrast keeps its
        // value of 1.
        Assert.False(contrast.SetField("Value", "5"));
        Assert.False(contrast.SetField("Value", "abc"));
        Assert.Equal(1, ((ILandoltCTask)task).StimulusContrast);
    }

    [Fact]
    public void AttributesOnADerivedClassSetWhatItsBaseDeclares()
    {
        var size = new RovingStimulusSize();
        Assert.Equal(0.25, size.LowerBound);
        Assert.Equal(GenerationPhase.Block, size.GenerationFrequency);
        var response = new ControlledQuadResponseScheme();
        Assert.Equal((0, 3), (response.Min, response.Max));
    }

    [Fact]
    public void EachChoiceStartsAsItsFirstListedTypeWithThatTypesDefaults()
    {
        var task = new LandoltCTask();
        Assert.Equal(0.5, Assert.IsType<FixedFixationDuration>(task.FixationDuration).Value);
        Assert.IsType<FixedPresentationAlgorithm>(((ILandoltCTask)task).GetAlgorithm());
        Assert.IsType<LandoltCTask>(new PLAssessmentInfo().TaskConfiguration);
    }

    [Fact]
    public void RovingGroupsDrawOnlyWhenAPhaseOfTheirFrequencyStarts()
    {
        var task = new LandoltCTask();
        Assert.True(task.Choose(nameof(task.StimulusSize), typeof(RovingStimulusSize)));
        IStimulusSize size = task.StimulusSize;
        // Before any phase the size is its 0.5 default, and a Trial phase leaves it alone because
        // this group draws per Block.
        Assert.Equal(0.5, size.GetStimulusSize());

        task.InitiatePhase(GenerationPhase.Trial);
        Assert.Equal(0.5, size.GetStimulusSize());

        var drawn = new HashSet<double>();
        for (int i = 0; i < 5; i++)
        {
            task.InitiatePhase(GenerationPhase.Block);
            drawn.Add(size.GetStimulusSize());
        }
        // Five Block phases must yield at least two distinct sizes.
        Assert.True(drawn.Count > 1);
    }
}
