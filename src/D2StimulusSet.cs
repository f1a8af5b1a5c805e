using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The sprites of the D2 glyphs, one for each stimulus in the order of D2Stim.
/// </summary>
public class D2StimulusSet : MonoBehaviour
{
    public enum D2Stim
    {
        DogTarget,
        MonkeyTarget,
        DogDistractor1,
        DogDistractor2,
        DogDistractor3,
        MonkeyDistractor1,
        MonkeyDistractor2,
        MonkeyDistractor3,
        LetterTarget,
        LetterDistractor1,
        LetterDistractor2,
        LetterDistractor3
    }

    [SerializeField] private Sprite[] sprites;

    public Dictionary<D2Stim, Sprite> InitializeStimSpritePairs()
    {
        var pairs = new Dictionary<D2Stim, Sprite>();
        for (int i = 0; i < sprites.Length; i++)
        {
            pairs[(D2Stim)i] = sprites[i];
        }
        return pairs;
    }
}
