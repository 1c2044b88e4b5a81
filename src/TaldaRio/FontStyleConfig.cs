/*
 * Serializable font colors, foreground and shadow, exposed through Hashable under "font_style"
 * with keys "font_color" and "shadow_color".
 */
using System;
using UnityEngine;

namespace TaldaRio
{
  [Serializable]
  [Name("font_style")]
  public class FontStyleConfig : Hashable
  {
    [Tooltip("Foreground color of the font")]
    [HashableField("font_color", "FFFFFFFF")]
    public Color FontColor = Color.white;

    [Tooltip("Shadow color of the font")]
    [HashableField("shadow_color", "7F7F7FFF")]
    public Color ShadowColor = Color.gray;
  }
}
