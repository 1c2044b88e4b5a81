/*
 * Wraps a tk2dTextMesh for text and color. When a CustomShader with a preset is present and
 * CreateCustomParams is on, color and outlineColor go through the shader's "_fontColor" and
 * "_secondColor" parameters instead of the mesh. Init runs on awake and caches the components. It
 * also reuses these parameters or creates them, seeded from the preset's values, with cyan and
 * grey as fallbacks.
 */
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
    public class Label : Node
    {
        public bool CreateCustomParams = true;
        
        tk2dTextMesh currentTextMesh;
        CustomShader customShader;
        ShaderPreset preset;

        CustomShader.CustomParam fontColor;
        CustomShader.CustomParam secondColor;

        public string text
        {
            get
            {
                // Returns an empty string until a text mesh is found.
                return currentTextMesh != null ? currentTextMesh.text : string.Empty;
            }
            set
            {
                // Looks the mesh up lazily so text can be set before OnAwake has cached it.
                if (currentTextMesh == null)
                    currentTextMesh = GetComponent<tk2dTextMesh>();
                
                if (currentTextMesh != null)
                    currentTextMesh.text = value;
            }
        }

        public Color color
        {
            get
            {
                // Fallback order is shader parameter, then mesh color, then cyan when neither
                // exists.
                return fontColor != null ? fontColor.ColorVal : (currentTextMesh != null ? currentTextMesh.color : Color.cyan);
            }
            set
            {
                if (fontColor != null)
                {
                    // With a font parameter the mesh color is left untouched; with neither target
                    // the value is dropped.
                    fontColor.ColorVal = value;
                }
                else if (currentTextMesh != null)
                {
                    currentTextMesh.color = value;
                }

            }
        }

        public Color outlineColor
        {
            get
            {
                // Without the shader parameter there is no outline; reads give grey and writes are
                // dropped.
                return secondColor != null ? secondColor.ColorVal : Color.grey;
            }
            set
            {
                if (secondColor != null)
                    secondColor.ColorVal = value;

            }
        }

        protected override void OnAwake()
        {
            base.OnAwake();
            Init();
        }

        void Init()
        {
            var tk2dText = GetComponent<tk2dTextMesh>();
            currentTextMesh = tk2dText;
            customShader = GetComponent<CustomShader>();


            // No shader parameters are created without a CustomShader that has a preset or when
            // CreateCustomParams is off, so color falls back to the mesh.
            if (customShader == null || !CreateCustomParams || customShader.Preset == null)
                return;


            preset = customShader.Preset;


            var fontPreset = preset.GetCustomParam("_fontColor");
            var fontValue = fontPreset != null ? fontPreset.ColorVal : Color.cyan;

            // An existing parameter is reused, so a value already set on the shader is not
            // overwritten by the preset's.
            if (!customShader.HasParam("_fontColor"))
            {
                fontColor = customShader.SetParam(new CustomShader.CustomParam("_fontColor", CustomShader.ParamType.Color, fontValue));
            }
            else
            {
                fontColor = customShader.GetParam("_fontColor");
            }

            var secondPreset = preset.GetCustomParam("_secondColor");
            var secondValue = secondPreset != null ? secondPreset.ColorVal : Color.grey;

            if (!customShader.HasParam("_secondColor"))
            {
                secondColor = customShader.SetParam(new CustomShader.CustomParam("_secondColor", CustomShader.ParamType.Color, secondValue));
            }
            else
            {
                secondColor = customShader.GetParam("_secondColor");
            }
        }
    }
}
