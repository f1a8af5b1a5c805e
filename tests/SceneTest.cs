using System.IO;
using System.Linq;
using UnityEngine;

// Scenes share the engine stand-in's one world, so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts a scene through the example's own builders, with a data folder of its own.
/// </summary>
public abstract class SceneTest
{
    protected Host host;

    protected Host Start(string scene, params string[] args)
    {
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests", Path.GetRandomFileName());
        host = new Host(Scene.Build(scene, args));
        return host;
    }

    /// <summary>
    /// The lines of the one log of that name in the data folder.
    /// </summary>
    protected static string[] LogLines(string name) =>
        File.ReadAllLines(Directory.GetFiles(Path.Combine(Application.persistentDataPath, "logs"), name + "_*").Single());

    protected string Run(params string[] commands)
    {
        string output = "";
        foreach (string command in commands)
        {
            output = host.Execute(command);
        }
        return output;
    }
}
