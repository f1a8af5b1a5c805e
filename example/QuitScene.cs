using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The quit/continue button on a canvas. "label &lt;text&gt;" shows it and sets its label, as the task
/// panels that own the button do.
/// </summary>
public class QuitScene : Scene
{
    private readonly Button button;
    private readonly TMP_Text label;

    public QuitScene()
    {
        GameObject canvas = CanvasNode();
        GameObject quit = Node("QuitButton", canvas.transform);
        quit.AddComponent<Image>();
        button = quit.AddComponent<Button>();
        label = Node("Label", quit.transform).AddComponent<TMP_Text>();
        quit.AddComponent<QuitAssessmentButton>();
        canvas.SetActive(true);
    }

    public override bool Handle(string[] words, StringBuilder output)
    {
        if (words[0] != "label")
        {
            return false;
        }
        button.gameObject.SetActive(true);
        label.text = string.Join(" ", words.Skip(1));
        return true;
    }
}
