/*
 * Builds one row of D2 glyphs for a stimulus type. Each slot is drawn at random from the type's
 * targets or distractors, a target is forced in when none was drawn, and then a button is
 * instantiated per slot, sized and initialized with its sprite from the engine's map, its row and
 * its position.
 */
using System.Collections.Generic;
using Stimuli;
using UnityEngine;
using D2Stim = D2StimulusSet.D2Stim;

/// <summary>
/// Builds a row of D2 glyphs for a stimulus type: about a third of them targets, at least one, and
/// the rest distractors of the same type.
/// </summary>
public class D2TrialBuilder : MonoBehaviour
{
    /// <summary>
    /// Serialized, so the inspector value replaces the default of 12 in a scene.
    /// </summary>
    [SerializeField] private int glyphsPerRow = 12;

    private readonly System.Random random = new System.Random();

    public List<D2Button> BuildRow(D2Engine engine, D2Button prefab, Transform parent, StimulusType type, int row, float size)
    {
        D2Stim[] targets, distractors;
        switch (type)
        {
            case StimulusType.Dog:
                targets = new[] { D2Stim.DogTarget };
                distractors = new[] { D2Stim.DogDistractor1, D2Stim.DogDistractor2, D2Stim.DogDistractor3 };
                break;
            case StimulusType.Monkey:
                targets = new[] { D2Stim.MonkeyTarget };
                distractors = new[] { D2Stim.MonkeyDistractor1, D2Stim.MonkeyDistractor2, D2Stim.MonkeyDistractor3 };
                break;
            case StimulusType.Mixed:
                targets = new[] { D2Stim.DogTarget, D2Stim.MonkeyTarget };
                distractors = new[] { D2Stim.DogDistractor1, D2Stim.DogDistractor2, D2Stim.DogDistractor3,
                    D2Stim.MonkeyDistractor1, D2Stim.MonkeyDistractor2, D2Stim.MonkeyDistractor3 };
                break;
            default:
                targets = new[] { D2Stim.LetterTarget };
                distractors = new[] { D2Stim.LetterDistractor1, D2Stim.LetterDistractor2, D2Stim.LetterDistractor3 };
                break;
        }

        var stims = new D2Stim[glyphsPerRow];
        for (int i = 0; i < glyphsPerRow; i++)
        {
            // Next(3) == 0 makes a slot a target with a one in three chance, otherwise a
            // distractor chosen evenly; over 12 slots that averages 4 targets.
            stims[i] = random.Next(3) == 0 ? targets[random.Next(targets.Length)] : distractors[random.Next(distractors.Length)];
        }
        // When no slot holds a target, one random slot is overwritten with the first target, which
        // for the mixed type is always the dog target.
        if (System.Array.TrueForAll(stims, s => System.Array.IndexOf(targets, s) < 0))
        {
            stims[random.Next(glyphsPerRow)] = targets[0];
        }

        var glyphs = new List<D2Button>();
        for (int position = 0; position < glyphsPerRow; position++)
        {
            D2Button glyph = Instantiate(prefab, parent);
            glyph.name = "Glyph";
            glyph.GetComponent<RectTransform>().sizeDelta = new Vector2(size, size);
            // The sprite map's indexer throws for a stimulus it lacks, so it must hold every
            // stimulus the row can draw.
            glyph.Initialize(engine, stims[position], engine.d2StimSpritePairs[stims[position]], row, position);
            glyphs.Add(glyph);
        }
        return glyphs;
    }
}
