using BGC.Audio;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class QuitAssessmentButton : MonoBehaviour
{
    private Button button;
    private TMP_Text text;

    private void Awake()
    {
        button = GetComponent<Button>();
        text = GetComponentInChildren<TMP_Text>();
        button.onClick.AddListener(ReturnToAssessmentRoot);
    }

    /// <summary>
    /// Start runs after Awake, so the listener is already attached when the button is hidden and
    /// labelled "Quit".
    /// </summary>
    private void Start()
    {
        gameObject.SetActive(false);
        text.text = "Quit";
    }

    /// <summary>
    /// Abort the battery while the button reads "Quit", otherwise advance to the next part of the battery.
    /// </summary>
    private void ReturnToAssessmentRoot()
    {
        // The action depends on the label text, so other code that relabels the button decides
        // between aborting and advancing; any label other than exactly "Quit" advances.
        if(text.text == "Quit")
        {
            BatteryManager.AbortBattery();
        }
        else
        {
            BatteryManager.AdvanceBatteryStage();
        }
        
    }
}
