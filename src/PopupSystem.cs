/*
 * Shows a modal message popup whose text, buttons and title depend on an integer type, and reports
 * the user's choice through an optional callback. OnAwake caches the remember checkbox and makes
 * the close button report a decline. Init then sets the title, body text and layout, and attaches
 * an accept handler chosen by type. It ends by toggling the title, buy button and Facebook button
 * from flags set along the way. Every accept handler passes true plus the checkbox state, then
 * closes the popup; the enum overload just forwards to the int overload.
 */
using System;
using TaldaRio;
using TaldaRio.Extensions;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using UnityEngine;

public class PopupSystem : TaldaRio.Popup
{
    /// <summary>
    /// Custom types are negative, so they never collide with the numeric types 2 and 15 that are
    /// handled before the enum switch; by C# sequencing, SimpleMessage is -99 and GrantPromo is
    /// -98.
    /// </summary>
    public enum CustomType
    {
        FacebookLoginReminer = -100,
        SimpleMessage,
        GrantPromo
    }

    PopupLoading popupLoading;

    CheckBox checkBoxRemember = null;

    /// <summary>
    /// Callback passed to Init: the first argument tells whether the user accepted, the second
    /// whether the remember box was checked at that moment; null means nobody is notified.
    /// </summary>
    Action<bool, bool> onAcceptAction = null;

    protected override void OnAwake()
    {
        base.OnAwake();

        Closable = false;

        checkBoxRemember = GetChildCheckBox("CheckBoxRemember");

        var buttonClose = GetChildButton("ButtonClose");
        // Closing counts as declining, so the callback gets false for both arguments and the
        // checkbox state is not reported.
        buttonClose.OnTouched += Button =>
            {
                if (onAcceptAction != null)
                    onAcceptAction(false, false);

                this.Close();
            };
    }

    /// <summary>
    /// type defaults to -1, which matches no custom value and lands in the default case, giving a
    /// plain Accept button.
    /// </summary>
    public void Init(string text, int type = -1, string title = null, bool remember = false, Action<bool, bool> onAccept = null, bool hasButton = true, ShaderPreset buttonPreset = null)
    {
        // Type 27 is handled exactly like type 2, the coins branch.
        if (type == 27)
            type = 2;

        // Any open loading popup is closed before this one is filled in.
        ClosePopup<PopupLoading>();
        onAcceptAction = onAccept;

        var labelTitle = GetChildLabel("LabelTitle");
        labelTitle.text = !string.IsNullOrEmpty(title) ? title : locales.Get("PopupSystem.Title");

        // The checkbox is both shown and pre-checked only when remember is true; the null check
        // covers popups without that child.
        if (checkBoxRemember != null)
        {
            checkBoxRemember.gameObject.SetActive(remember);
            checkBoxRemember.SetChecked(remember);
        }

        var labelText = GetChildLabel("LabelText");

        bool showTitle = true;
        bool hasButtonBuy = true;
        bool hasButtonLogin = false;

        var buttonBuy = GetChildButton("ButtonBuy");

        // Without a button the body label moves from local y 46 down to -4.3; with a button, an
        // optional shader preset restyles the buy button.
        if (!hasButton)
        {
            hasButtonBuy = false;
            labelText.transform.localPosition = new Vector3(0, -4.3f, 0);
        }
        else
        {
            labelText.transform.localPosition = new Vector3(0, 46f, 0);
            if (buttonPreset != null)
            {
                buttonBuy.GetComponent<CustomShader>().Preset = buttonPreset;
            }
        }
        labelText.text = text;

        // Type 2 turns the buy button into a coin-pack request that reports acceptance and closes,
        // and starts the scene's campaign coroutine with argument 8; type 15 below mirrors this
        // for credits with argument 9.
        if (type == 2)
        {
            buttonBuy.OnTouched += _ =>
            {
                gameClient.RequestCurrencyPacks(StoreCurrencyPack.TypeMoney);
                if (onAcceptAction != null)
                    onAcceptAction(true, checkBoxRemember != null && checkBoxRemember.Checked);

                this.Close();
            };

            StartCoroutine(TaldaRio.GameController.GetCurrentScene().ShowCampaigns(8));

            GetChildLabel("ButtonBuyText").text = locales.Get("PopupSystem.ButtonBuy.Coins");
        }
        else if (type == 15)
        {
            buttonBuy.OnTouched += _ =>
            {
                gameClient.RequestCurrencyPacks(StoreCurrencyPack.TypeCredits);
                if (onAcceptAction != null)
                    onAcceptAction(true, checkBoxRemember != null && checkBoxRemember.Checked);

                this.Close();
            };

            StartCoroutine(TaldaRio.GameController.GetCurrentScene().ShowCampaigns(9));

            GetChildLabel("ButtonBuyText").text = locales.Get("PopupSystem.ButtonBuy.Credits");
        }
        else
        {
            // hasListener marks the types that use the buy button as a generic Accept button.
            bool hasListener = false;
            switch ((CustomType)type)
            {
                // The Facebook reminder swaps the buy button for the Facebook button; its handler
                // reports acceptance and closes before starting the Facebook account match.
                case CustomType.FacebookLoginReminer:
                    showTitle = true;
                    hasButtonBuy = false;
                    hasButtonLogin = true;
                    GetChildLabel("LabelTitle").text = locales.Get("PopupSystem.FacebookTitle");
                    GetChildButton("ButtonFacebook").OnTouched += _ =>
                        {
                            if (onAcceptAction != null)
                                onAcceptAction(true, checkBoxRemember != null && checkBoxRemember.Checked);

                            this.Close();

                            GameController.Instance.Connection.MatchFacebookAccount();
                        };
                    GetChildLabel("ButtonBuyText").text = string.Empty;
                    break;
                case CustomType.GrantPromo:
                    GetChildLabel("LabelTitle").text = locales.Get("PopupSystem.PSPromoTitle");
                    hasListener = true;
                    break;
                case CustomType.SimpleMessage:
                    // A simple message shows its title only when the caller passed one, instead of
                    // showing the default title set above.
                    showTitle = !string.IsNullOrEmpty(title);
                    hasListener = true;
                    break;
                default:
                    hasListener = true;
                    break;
            }

            if (hasListener)
            {
                buttonBuy.OnTouched += _ =>
                    {
                        if (onAcceptAction != null)
                            onAcceptAction(true, checkBoxRemember != null && checkBoxRemember.Checked);

                        Close();
                    };

                GetChildLabel("ButtonBuyText").text = locales.Get("Generic.Accept");
            }

        }

        // Visibility is applied last, so each branch only sets flags; the Facebook button is shown
        // only for the reminder type.
        labelTitle.gameObject.SetActive(showTitle);
        buttonBuy.gameObject.SetActive(hasButtonBuy);

        var buttonFacebook = GetChildButton("ButtonFacebook");
        buttonFacebook.gameObject.SetActive(hasButtonLogin);
    }

    /// <summary>
    /// Casts the enum to int; the int overload casts it back in its switch, so this behaves the
    /// same as passing the numeric value.
    /// </summary>
    public void Init(string text, CustomType customType, string title = null, bool remember = false, Action<bool, bool> onAccept = null, bool hasButton = true, ShaderPreset buttonPreset = null)
    {
        Init(text, (int)customType, title, remember, onAccept, hasButton, buttonPreset);
    }
}
