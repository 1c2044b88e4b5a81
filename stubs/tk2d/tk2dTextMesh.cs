// Stand-in for 2D Toolkit (tk2d): tk2dTextMesh and tk2dFontData. A label keeps its text and everything set on it;
// nothing is drawn, and the mesh bounds are a plain estimate from the character count.
using System;
using UnityEngine;

public class tk2dFontData
{
    public string name = "DefaultFont";
    public Material materialInst;
}

public class tk2dTextMesh : MonoBehaviour
{
    // Plain glyph metrics of the estimate, in the label's units before its scale.
    private const float CharWidth = 16f;
    private const float LineHeight = 32f;

    private string textValue = string.Empty;

    public tk2dFontData font = new tk2dFontData();
    public Color color = Color.white;
    public TextAnchor anchor = TextAnchor.UpperLeft;
    public Vector3 scale = Vector3.one;
    public int maxChars = 255;
    public int wordWrapWidth;

    public string text
    {
        get { return textValue; }
        set { textValue = value ?? string.Empty; }
    }

    public void Commit()
    {
    }

    public Bounds GetEstimatedMeshBoundsForString(string str)
    {
        int columns = 0;
        int lines = 0;
        int wrapColumns = wordWrapWidth > 0 ? Math.Max(1, (int)(wordWrapWidth / CharWidth)) : int.MaxValue;
        foreach (string line in (str ?? string.Empty).Split('\n'))
        {
            int length = line.Length;
            lines += Math.Max(1, (length + wrapColumns - 1) / wrapColumns);
            columns = Math.Max(columns, Math.Min(length, wrapColumns));
        }
        Vector3 size = new Vector3(columns * CharWidth * scale.x, lines * LineHeight * scale.y, 0f);
        return new Bounds(new Vector3(size.x * 0.5f, -size.y * 0.5f, 0f), size);
    }
}
