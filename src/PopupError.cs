/*
 * Shows a message popup with an icon and coloured text for one of three feedback kinds, and closes
 * on the next touch or left click. OnAwake caches the label and icon and applies the error look by
 * default; callers then change it with SetText and SetFeedback.
 */
using System.Diagnostics.CodeAnalysis;
using TaldaRio;
using UnityEngine;

[SuppressMessage("Gendarme.Rules.Correctness", "CheckParametersNullityInVisibleMethodsRule",
    Justification = "FxCop equivalent warning")]
public class PopupError : Popup
{
    private tk2dTextMesh labelText;
    private tk2dSprite iconError;
    public enum FeedbackType {Error, Ok, Neutral};
    /// <summary>
    /// Both arrays are indexed by (int)FeedbackType, so their order must match Error, Ok, Neutral.
    /// </summary>
    protected readonly string[] FeebackIconName = {"cross", "visto", "info-checked"};
    protected readonly Color[] FeebackLabelColor = {new Color(0.98f, 0.05f, 0.033f, 1), new Color(0.455f, 0.7f, 0f, 1),new Color(0.42f, 0.71f, 0.855f, 1)};

    public PopupError()
    {
    }

    protected override void OnAwake()
    {
        base.OnAwake();
        this.InitLabels();
        this.SetFeedback(FeedbackType.Error);
    }

    /// <summary>
    /// Must run before SetText or SetFeedback, which use these cached references.
    /// </summary>
    protected virtual void InitLabels()
    {
        this.labelText = this.GetChildLabel("LabelText");
        this.iconError = this.GetChildSprite("IconError");
    }

    public virtual void SetText(string text)
    {
        labelText.text = text;
    }

    public virtual void SetFeedback(FeedbackType type)
    {
        iconError.SetSprite(this.FeebackIconName[(int)type]);
        labelText.color = this.FeebackLabelColor[(int)type];
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();
        // close if anywhere touched
        if (Input.touchCount > 0 || Input.GetMouseButtonDown(0))
        {
            this.Close();
        }
    }
}
