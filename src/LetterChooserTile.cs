/*
 * A button bound to one character, showing it upper-cased in its "LabelCharacter" child text mesh
 * and able to tint its current sprite.
 */
using System;

using TaldaRio;
using TaldaRio.Extensions;

using UnityEngine;

public class LetterChooserTile : Button
{
    public char Character { get; private set; }

    public void Init(char newCharacter)
    {
        Character = newCharacter;
        // Needs a child named "LabelCharacter" with a tk2dTextMesh.
        var labelChar = transform.FindChild("LabelCharacter").GetComponent<tk2dTextMesh>();
        labelChar.text = Character.ToString().ToUpper();
    }

    public void SetBackgroundColor(Color color)
    {
        CurrentSprite.Map(cs =>
                          {
                              // The lambda passed to Map assigns the given color to the sprite it
                              // receives.
                              var c = color;
                              cs.color = c;
                              return c;
                          });
    }
}
