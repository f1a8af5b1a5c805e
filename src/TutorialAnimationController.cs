using UnityEngine;

/// <summary>
/// Shows the tapping hand of a tutorial while its clip plays, for the clip's length.
/// </summary>
public class TutorialAnimationController : MonoBehaviour
{
    private float remaining;

    public void PlayAnimation(AnimationClip clip)
    {
        remaining = clip.length;
        gameObject.SetActive(true);
    }

    public void StartInactiveState() => gameObject.SetActive(false);

    private void Update()
    {
        remaining -= Time.deltaTime;
        if (remaining <= 0f)
        {
            StartInactiveState();
        }
    }
}
