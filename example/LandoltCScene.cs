using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using BGC.Parameters;
using Stimuli.PL;
using Stimuli.PL.LandoltC;

/// <summary>
/// A Landolt C task as the settings system makes it. "select &lt;property&gt; &lt;type&gt;" chooses a listed
/// type for a property, "set &lt;property|task&gt; &lt;field&gt; &lt;value&gt;" sets a field of a group where the settings take the value, "phase
/// &lt;phase&gt;" starts a generation phase and "read" prints every value the task hands out.
/// </summary>
public class LandoltCScene : Scene
{
    private readonly LandoltCTask task = new LandoltCTask();

    public override bool Handle(string[] words, StringBuilder output)
    {
        switch (words[0])
        {
            case "select":
                Type choice = typeof(LandoltCTask).Assembly.GetTypes().Concat(typeof(PropertyGroup).Assembly.GetTypes())
                    .FirstOrDefault(t => t.Name == words[2]);
                output.AppendLine(choice != null && task.Choose(words[1], choice)
                    ? $"{words[1]}: {words[2]}"
                    : $"{words[2]} cannot be chosen for {words[1]}");
                return true;
            case "set":
                var group = words[1] == "task" ? task : typeof(LandoltCTask).GetProperty(words[1])?.GetValue(task) as PropertyGroup;
                output.AppendLine(group == null || !group.HasField(words[2]) ? $"No field {words[2]} in {words[1]}"
                    : group.SetField(words[2], words[3]) ? $"{words[1]}.{words[2]} = {words[3]}"
                    : $"{words[3]} is not taken for {words[1]}.{words[2]}");
                return true;
            case "phase":
                task.InitiatePhase(Enum.Parse<GenerationPhase>(words[1], true));
                return true;
            case "read":
                foreach (PropertyInfo value in typeof(ILandoltCTask).GetProperties())
                {
                    output.AppendLine($"{value.Name}: {Convert.ToString(value.GetValue(task), CultureInfo.InvariantCulture)}");
                }
                output.AppendLine($"Algorithm: {((ILandoltCTask)task).GetAlgorithm().GetType().Name}");
                return true;
            default:
                return false;
        }
    }
}
