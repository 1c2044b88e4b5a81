/*
 * A list button for one invite provider: Init uses the provider id as the icon sprite name, the
 * label's locale key and its text. Touches arriving from the ButtonScrollBar on the same object
 * are re-raised as OnTouched carrying that id.
 */
using System;
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;

public class SmartInvitesProviderButton : Node {
    public event Action<string> OnTouched;

    public string ProviderId { get; private set; }

    tk2dSprite providerIconSprite;
    LocalizedLabel providerNameLabel;
    ButtonScrollBar buttonScrollbar;

    protected override void OnAwake() {
        base.OnAwake();
        this.providerIconSprite = GetChildSprite("ProviderIconSprite");
        this.providerNameLabel = GetChildWidget<LocalizedLabel>("ProviderNameLabel");
        this.buttonScrollbar = GetComponent<ButtonScrollBar>();
        // Subscribed once here, so Init can be called again to reuse the button for another
        // provider without adding a second handler.
        this.buttonScrollbar.OnTouched += OnTouchedInternal;
    }


    public void Init(string providerId) {
        this.ProviderId = providerId;
        this.providerIconSprite.SetSprite(providerId);
        this.providerNameLabel.LocaleKey = providerId;
        this.providerNameLabel.SetLabelText(providerId);
    }

    void OnTouchedInternal(Button button) {
        // Raises nothing when no listener is attached; ProviderId is null if Init has not run.
        if(this.OnTouched != null) {
            this.OnTouched(this.ProviderId);
        }
    }
}
