using System.Text;
using Stimuli.Pod;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The Pod calibration panel and its UI, each dropdown and input field under a parent of its own,
/// and the clip player; the panel has focus when the scene opens. "reopen" takes the focus away and
/// gives it back.
/// </summary>
public class CalibrationScene : Scene
{
    private readonly PodCalibrationPanel panel;

    public CalibrationScene()
    {
        GameObject canvas = CanvasNode();
        GameObject frame = Node("CalibrationPanel", canvas.transform);
        panel = frame.AddComponent<PodCalibrationPanel>();
        Text instructions = Node("Instructions", frame.transform).AddComponent<Text>();
        Button continueButton = LabelledButton("Continue", frame.transform);
        Button cancelButton = LabelledButton("Cancel", frame.transform);
        Wire(panel,
            ("clipPlayer", Node("ClipPlayer", canvas.transform).AddComponent<PodAwareClipPlayer>()),
            ("instructionsText", instructions),
            ("calibrationChannelText", Node("Channel", Node("ChannelRow", frame.transform).transform).AddComponent<Text>()),
            ("continueButton", continueButton),
            ("continueButtonText", continueButton.GetComponentInChildren<Text>(true)),
            ("cancelButton", cancelButton),
            ("cancelButtonText", cancelButton.GetComponentInChildren<Text>(true)),
            ("comPortDropdown", Field<Dropdown>("Port", frame.transform)),
            ("slmChannelDropdown", Field<Dropdown>("SLMChannel", frame.transform)),
            ("ipInputField", Field<InputField>("IP", frame.transform)),
            ("userNameInputField", Field<InputField>("User", frame.transform)),
            ("passwordInputField", Field<InputField>("Password", frame.transform)));
        canvas.SetActive(true);
        panel.FocusAcquired();
    }

    private static T Field<T>(string name, Transform parent) where T : Selectable, new() =>
        Node(name, Node(name + "Row", parent).transform).AddComponent<T>();

    public override bool Handle(string[] words, StringBuilder output)
    {
        if (words[0] != "reopen")
        {
            return false;
        }
        panel.FocusLost();
        panel.FocusAcquired();
        return true;
    }
}
