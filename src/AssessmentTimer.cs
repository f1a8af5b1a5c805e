using System;
using UnityEngine;

/// <summary>
/// Counts down while its object is active and calls back once the time is up.
/// </summary>
public class AssessmentTimer : MonoBehaviour
{
    private float remaining;
    private Action callback;

    public void StartTimer(float seconds, Action onTimeUp)
    {
        remaining = seconds;
        callback = onTimeUp;
    }

    public float GetRemainingTime() => callback == null ? 0f : Math.Max(0f, remaining);

    public void KillTimer() => callback = null;

    private void Update()
    {
        if (callback == null)
        {
            return;
        }
        remaining -= Time.deltaTime;
        if (remaining <= 0f)
        {
            Action onTimeUp = callback;
            callback = null;
            onTimeUp();
        }
    }
}
