/*
 * Builds a grid of letter tiles from a vowel set and a consonant set, shows or hides each group
 * according to ChooserMode, and forwards tile touches through OnChoosedLetter. InitLetters merges
 * and sorts both sets and creates one tile per distinct character, parented to this object. The
 * GridLayout on the same object places them in creation order. Setting ChooserMode toggles the
 * groups and re-lays out the grid. It needs InitLetters first: before that both arrays are null
 * and nothing is toggled. HighlightTiles recolors the tiles whose character appears in a list of
 * strings.
 */
using System;
using System.Collections.Generic;
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

public class LetterChooser : Node
{
    public enum Mode
    {
        Vowels,
        Consonants,
        Combined
    }

    public GameObject LetterChooserTileExample;
    public delegate void LetterChoosed(LetterChooserTile tile);
    /// <summary>
    /// Raised with the touched tile each time any tile is touched; left null, touches are ignored.
    /// </summary>
    public LetterChoosed OnChoosedLetter;

    public Mode ChooserMode
    {
        get { return _mode; }
        // Each assignment, even of the same mode, re-applies visibility and re-runs the layout.
        set
        {
            _mode = value;
            UpdatedMode();
        }
    }

    Mode _mode;

    public Color NormalColor = new Color32(255, 255, 255, 255);
    public Color HighlightedColor = new Color32(144, 195, 212, 255);

    char[] vowels;
    char[] consonants;

    /// <summary>
    /// One tile per character; a character in both sets still gets one tile.
    /// </summary>
    readonly Dictionary<char, GameObject> tiles = new Dictionary<char, GameObject>();

    public void InitLetters(char[] newVowels, char[] newConsonants)
    {
        vowels = newVowels;
        consonants = newConsonants;

        var abc = new List<char>(newVowels.Length + newConsonants.Length);
        abc.AddRange(vowels);
        abc.AddRange(consonants);
        // Sorting makes tiles get created, and so laid out, in character order rather than vowels
        // first.
        abc.Sort();

        UpdatedLetters(abc.ToArray());
    }

    void UpdatedLetters(char[] abecedary)
    {
        for (int i = 0; i < abecedary.Length; i++)
        {
            var c = abecedary[i];
            // Characters that already have a tile keep it, so repeated InitLetters calls only add
            // tiles and never remove old ones.
            if (!tiles.ContainsKey(c))
                tiles.Add(c, NewTile(c));
        }

        var g = GetComponent<TaldaRio.GridLayout>();
        // Re-layout so newly added children get grid positions.
        g.Layout();
    }

    void UpdatedMode()
    {
        switch (ChooserMode)
        {
            case Mode.Consonants:
                EnableConsonants(true);
                EnableVowels(false);
                break;
            case Mode.Vowels:
                EnableConsonants(false);
                EnableVowels(true);
                break;
            case Mode.Combined:
                EnableConsonants(true);
                EnableVowels(true);
                break;
        }

        var g = GetComponent<TaldaRio.GridLayout>();
        g.Layout();
    }

    void EnableConsonants(bool enable)
    {
        if (consonants == null)
            return;

        for (int i = 0; i < consonants.Length; i++)
        {
            // Every consonant must have a tile from InitLetters, or the dictionary lookup throws.
            var d = tiles[consonants[i]];
            d.gameObject.SetActive(enable);
        }
    }

    void EnableVowels(bool enable)
    {
        if (vowels == null)
            return;

        for (int i = 0; i < vowels.Length; i++)
        {
            var v = tiles[vowels[i]];
            v.gameObject.SetActive(enable);
        }
    }


    GameObject NewTile(char character)
    {
        // Clones the prefab, which must carry a LetterChooserTile component.
        var tile = Instantiate(LetterChooserTileExample) as GameObject;
        // Parenting under this transform makes the tile a child that the grid positions.
        tile.transform.parent = transform;
        tile.transform.localPosition = Vector2.zero;
        tile.transform.localScale = Vector2.one;
        tile.name = "Tile." + character.ToString().ToUpper();
        var scriptTile = tile.GetComponent<LetterChooserTile>();
        scriptTile.Init(character);
        // The handler captures this tile, so the callback receives the tile itself whatever
        // argument OnTouched passes.
        scriptTile.OnTouched = _ => { if(OnChoosedLetter != null) OnChoosedLetter(scriptTile); };

        return tile;
    }

    public void HighlightTiles(List<string> chars)
    {
        foreach (var keyValuePair in tiles)
        {
            var tile = keyValuePair.Value.GetComponent<LetterChooserTile>();

            // Skips children with no LetterChooserTile instead of failing.
            if (!tile)
                continue;

            // Matching is exact and case-sensitive on the one-character string, so "a" does not
            // highlight 'A'.
            tile.SetBackgroundColor(chars.Contains(keyValuePair.Key.ToString())
                                 ? HighlightedColor
                                 : NormalColor);
        }
    }
}
