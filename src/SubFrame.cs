using UnityEngine;

/// <summary>
/// A panel of a frame, told when it gains and loses focus.
/// </summary>
public abstract class SubFrame : MonoBehaviour
{
    public abstract void FocusAcquired();
    public abstract void FocusLost();
}
