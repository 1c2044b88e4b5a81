/*
 * Runs a slide-out info panel for a mini game. OnStart records the panel's resting position,
 * caches the mode label and wires the toggle and quit buttons. UpdateLabels, ChangeTypeLabel and
 * ChangeModeLabel then rewrite the type, bag and mode text from the values passed in. Each toggle
 * moves the panel between its resting spot and the spot of the MiniGameInfoPosition object.
 */
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;

public class MiniGameInfo : Node
{
    #region Attributes
    /// <summary>
    /// Captured in OnStart. ToggleWidget moves the panel back here when closing it.
    /// </summary>
    Vector3 originalPosition;
    /// <summary>
    /// True while the panel sits at the open spot. It is flipped on every toggle.
    /// </summary>
    bool active = false;

    /// <summary>
    /// Only assigned in OnStart, so ChangeModeLabel depends on OnStart having run first.
    /// </summary>
    tk2dTextMesh modeValue;
    #endregion

    #region Methods

    #region Overrides
    protected override void OnStart()
    {        
        originalPosition = transform.localPosition;
        modeValue = GetChildLabel("LabelModeValue");

        if (GetChildGameObject("Mode"))
            GetChildGameObject("Mode").SetActive(false);

        //Button for toggling the info widget
        GameObject.Find("ButtonMiniGameInfo").Map(b => { 
            b.GetComponent<Button>().Map(bb => { 
                bb.OnTouched = _ => ToggleWidget(); 
            });
        });

        var quit = GetChildButton("ButtonQuit");
        if(quit)
            quit.OnTouched = _ => { if (CurrentScene != null) CurrentScene.OnBackButtonPressed(); };
    }
    #endregion

    #region External
    public void UpdateLabels(bool fast, bool pairs, long bag)
    {
        var typeValue = GetChildLabel("LabelTypeValue");
        var bagValue = GetChildLabel("LabelBagValue");
        var spriteType = GetChildSprite("SpriteType");
        
        // Starts from the normal text and resets the sprite to "normal" on every call, so a turbo
        // or pairs sprite from an earlier call does not linger.
        var type = PersistentSingleton<Locales, HideInHierarchy>.GetInstance().Get("MiniGameInfo.typeNormal");
        
        if(spriteType != null)
            spriteType.SetSprite("normal");

        // The combined case is tested first. It changes only the text, so fast=true with
        // pairs=true gives the typeFastPairs text but keeps the "normal" sprite.
        if (fast == true && pairs == true)
        {
            type = PersistentSingleton<Locales, HideInHierarchy>.GetInstance().Get("MiniGameInfo.typeFastPairs");
        }
        else if (fast == true)
        {
            type = PersistentSingleton<Locales, HideInHierarchy>.GetInstance().Get("MiniGameInfo.typeTurbo");
            if (spriteType != null)
                spriteType.SetSprite("turbo");
        }
        else if (pairs == true)
        {
            type = PersistentSingleton<Locales, HideInHierarchy>.GetInstance().Get("MiniGameInfo.typePairs");
            if (spriteType != null)
                spriteType.SetSprite("pairs");
        }

        typeValue.text = type;
        // The bag count goes through the ToStringLocale extension instead of a plain ToString.
        bagValue.text = bag.ToStringLocale();
    }

    public void ChangeTypeLabel(string type)
    {
        var typeLabel = GetChildLabel("LabelTypeValue");
        typeLabel.text = type;
    }

    public void ChangeModeLabel(string mode)
    {
        // The Mode group is hidden again every time the mode text changes.
        if (GetChildGameObject("Mode"))
            GetChildGameObject("Mode").SetActive(false);

        modeValue.text = mode;
    }
    #endregion

    private void ToggleWidget()
    {
        // When closed, the open target is looked up by name on each toggle. When open, the panel
        // returns to originalPosition.
        Vector3 position = active ? originalPosition : GameObject.Find("MiniGameInfoPosition").transform.localPosition;
        RunAction(new NodeActionMoveTo(0.3f, position) { Interpolator = new Interpolator.Fade() });
        // The flag flips as soon as the move starts, not when the 0.3 second fade-interpolated
        // move ends.
        active = !active;
    }
    #endregion
}
