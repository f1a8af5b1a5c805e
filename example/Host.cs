using System;
using System.Globalization;
using System.Linq;
using System.Text;
using BGC.UI.Dialogs;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The host's part of every scene: it runs the frame loop, carries out the commands as a
/// participant's taps and prints the screen.
/// </summary>
public class Host
{
    private readonly Scene scene;

    public Host(Scene scene)
    {
        this.scene = scene;
        // Runs one frame before the first command, so the first screen printed already shows the
        // scene after a frame.
        EngineLoop.RunFrame();
    }

    /// <summary>
    /// Carries out one command; returns what it printed followed by the screen, or null on quit.
    /// </summary>
    public string Execute(string line)
    {
        // Repeated spaces are dropped. A blank line gives no words, so the null case treats it
        // like "show".
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var output = new StringBuilder();
        int frames = 1;
        switch (words.FirstOrDefault())
        {
            case "quit":
                return null;
            case null:
            case "show":
                break;
            case "click":
                // Calls the nearest click handler at or above the object directly, with no hit
                // test, so anything covering the object does not block it.
                Find(words[1], 1, output)?.GetComponentInParent<IPointerClickHandler>()?.OnPointerClick(new PointerEventData(null));
                break;
            case "tap":
                // The optional count picks the n-th match, counted from 1.
                GameObject target = Find(words[1], words.Length > 2 ? int.Parse(words[2]) : 1, output);
                Vector3 centre = target == null ? default : target.transform.position;
                // Goes through the event system at the object's position, so whatever is hit there
                // takes the tap, which may not be the object named.
                if (target != null && !EventSystem.Click(new Vector2(centre.x, centre.y)))
                {
                    output.AppendLine("Nothing took the tap.");
                }
                break;
            case "type":
                InputField field = Find(words[1], 1, output)?.GetComponent<InputField>();
                if (field != null)
                {
                    // The remaining words are joined with single spaces, so runs of spaces in the
                    // typed text collapse to one.
                    field.text = string.Join(" ", words.Skip(2));
                }
                break;
            case "choose":
                Dropdown dropdown = Find(words[1], 1, output)?.GetComponent<Dropdown>();
                if (dropdown != null)
                {
                    // The value is the index of the option, counted from 0.
                    dropdown.value = int.Parse(words[2]);
                }
                break;
            case "answer":
                if (ModalDialog.IsOpen)
                {
                    // The response name is matched without regard to case. It is ignored when no
                    // dialog is open.
                    ModalDialog.Answer(Enum.Parse<ModalDialog.Response>(words[1], true));
                }
                break;
            case "wait":
                // Turns seconds into frames, rounded and never fewer than one. With a FrameTime of
                // 0.02, "wait 1" runs 50 frames and "wait 0.001" still runs 1. The invariant
                // culture makes "0.5" parse the same in every locale.
                frames = Math.Max(1, (int)Math.Round(double.Parse(words[1], CultureInfo.InvariantCulture) / EngineLoop.FrameTime));
                break;
            default:
                if (!scene.Handle(words, output))
                {
                    output.AppendLine($"Unknown command: {words[0]}");
                }
                break;
        }
        // Every command except quit, including show and unknown ones, advances at least one frame
        // before the screen is printed.
        for (int i = 0; i < frames; i++)
        {
            EngineLoop.RunFrame();
        }
        return output.Append(Screen()).ToString();
    }

    /// <summary>
    /// Each active object on a canvas that shows something, in hierarchy order.
    /// </summary>
    public string Screen()
    {
        var screen = new StringBuilder();
        // Objects with no canvas above them, such as the prefabs, are left out.
        foreach (GameObject o in EngineLoop.Hierarchy.Where(o => o.activeInHierarchy && o.GetComponentInParent<Canvas>() != null))
        {
            string shown = Describe(o);
            if (shown.Length > 0)
            {
                // Indents two spaces for each ancestor.
                int depth = 0;
                for (Transform t = o.transform.parent; t != null; t = t.parent)
                {
                    depth++;
                }
                screen.AppendLine(new string(' ', 2 * depth) + o.name + shown);
            }
        }
        if (ModalDialog.IsOpen)
        {
            // Newlines are escaped so the dialog stays on one line.
            screen.AppendLine($"Dialog \"{ModalDialog.Title}\": \"{ModalDialog.Text.Replace("\n", "\\n")}\" [{string.Join(" | ", ModalDialog.Buttons)}]");
        }
        return screen.ToString();
    }

    private static string Describe(GameObject o)
    {
        var shown = new StringBuilder();
        // A Text component is read first; TMP_Text is used only when there is no Text.
        string text = o.GetComponent<Text>()?.text ?? o.GetComponent<TMP_Text>()?.text;
        if (!string.IsNullOrEmpty(text))
        {
            shown.Append($" \"{text.Replace("\n", "\\n")}\"");
        }
        Image image = o.GetComponent<Image>();
        // Images with no sprite, or fully transparent, are not shown.
        if (image != null && image.sprite != null && image.color.a > 0)
        {
            Color c = image.color;
            shown.Append($" [{image.sprite.name}]");
            // White adds nothing, and pure red and pure blue are named. Any other colour is
            // printed as r,g,b with up to two decimals. Alpha is never printed.
            shown.Append(c.r == 1 && c.g == 1 && c.b == 1 ? "" : c.r == 1 && c.g == 0 && c.b == 0 ? " <red>"
                : c.r == 0 && c.g == 0 && c.b == 1 ? " <blue>" : $" <{c.r:0.##},{c.g:0.##},{c.b:0.##}>");
        }
        InputField field = o.GetComponent<InputField>();
        if (field != null)
        {
            shown.Append($" [input \"{field.text}\"]");
        }
        Dropdown dropdown = o.GetComponent<Dropdown>();
        if (dropdown != null)
        {
            shown.Append($" [choice {string.Join(" | ", dropdown.options.Select((option, i) => (i == dropdown.value ? "*" : "") + option.text))}]");
        }
        Button button = o.GetComponent<Button>();
        if (button != null)
        {
            shown.Append(button.interactable ? " (button)" : " (button) (disabled)");
        }
        return shown.ToString();
    }

    /// <summary>
    /// The n-th active object of that name (or a clone of it), counted from 1 in hierarchy order.
    /// </summary>
    private static GameObject Find(string name, int n, StringBuilder output)
    {
        // An n of 0 or less skips nothing, so it finds the same object as 1.
        GameObject found = EngineLoop.Hierarchy.Where(o => o.activeInHierarchy && (o.name == name || o.name == name + "(Clone)"))
            .Skip(n - 1).FirstOrDefault();
        if (found == null)
        {
            output.AppendLine($"No active object named {name} ({n}).");
        }
        return found;
    }
}
