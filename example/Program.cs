using System;
using System.Linq;

/// <summary>
/// Starts a scene and reads commands from standard input, one a line, printing the screen after
/// each.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length == 0)
        {
            Console.Error.WriteLine("usage: dotnet run --project example -- <scene> [options]");
            return 2;
        }
        var host = new Host(Scene.Build(args[0], args.Skip(1).ToArray()));
        Console.WriteLine(host.Screen());
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string output;
            try
            {
                output = host.Execute(line);
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException
                || e is IndexOutOfRangeException)
            {
                // The command's words can't be read, or one is missing: say so, and read the next command.
                output = $"Error: {e.Message}{Environment.NewLine}{host.Screen()}";
            }
            if (output == null)
            {
                break;
            }
            Console.WriteLine("> " + line);
            Console.WriteLine(output);
        }
        return 0;
    }
}
