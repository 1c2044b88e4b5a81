/*
 * Offers two ways to buy currency on Android: the Play Store path requests currency pack 0 from
 * the game client, and the Fortumo path starts a StoreController purchase. Either choice closes
 * the popup.
 */
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;


public class PopupAndroidPaymentMethod : Popup {

  private Button buttonBuyPlayStore;
  private Button buttonBuyFortumo;

  private Button buttonClose;

  protected override void OnStart() {
    base.OnStart();

    buttonClose = GetChildButton("ButtonClose");
    buttonClose.OnTouched = delegate(Button x) {
      Close();
    };

    buttonBuyPlayStore = GetChildButton("ButtonBuyPlayStore");
    buttonBuyPlayStore.OnTouched = delegate(Button x) {
      gameClient.RequestCurrencyPacks(0);
      this.Close();
    };

    buttonBuyFortumo = GetChildButton("ButtonBuyFortumo");
    // The Fortumo button is switched on here whatever its state in the prefab.
    buttonBuyFortumo.gameObject.SetActive(true);
    buttonBuyFortumo.OnTouched = delegate(Button x) {
      StoreController.BeginPurchase("monedas", StoreController.PaymentSystem.Fortumo);
      this.Close();
    };
  }
}
