/*
 * Stores a shader choice, vertex color, default-shader flag and named custom parameters, and looks
 * parameters up by name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TaldaRio
{
public class ShaderPreset : ScriptableObject {
    public Shader PresetShader;
    public Color VertextColor;
    public bool UseDefaultShader;
	public List<CustomShader.CustomParam> Params = new List<CustomShader.CustomParam>();

    public CustomShader.CustomParam GetCustomParam(string name) {
	    int index = FindCustomParamIndex(name);
        // A missing name yields null rather than throwing.
        return (index == -1 || index >= Params.Count) ? null : Params[index];
    }

	private int FindCustomParamIndex(string name)
	{
		for (int i = 0; i < Params.Count; i++) {
			// Matches names case-sensitively and returns the first hit, so later duplicates are
			// never found.
			if (Params[i].Name.Equals(name)) {
				return i;
			}
		}
		return -1;
	}
}
}
