/*
 * Shows purchasable packs for one currency together with the player's balance. OnAwake decides
 * which of the TrialPay and Fortumo buttons can be offered and, if either is missing, moves the
 * title and the remaining button to virtual positions. Init draws one band per pack into the
 * VirtualBandsList slots and records the currency type, which chooses whether
 * OnUserVariablesUpdated shows coins or credits. That handler is subscribed in OnStart and removed
 * in OnDie, so balance changes refresh the labels while the popup lives.
 */
using System;
using Sfs2X.Entities.Data;
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;
using Fortumo;

public class PopupStore : Popup 
{
	public GameObject StoreBandWidget;
	public Button ButtonBuyFortumo;

    /// <summary>
    /// This is the currency of the drawn packs: 0 shows coins and 1 shows credits, while other
    /// values leave the balance labels untouched.
    /// </summary>
    int storeType = 0;
    public PopupStore(){}

    protected override void OnAwake()
    {
        base.OnAwake();

		Button buttonClose = GetChildButton("ButtonClose");
		if (buttonClose) {
			buttonClose.OnTouched = delegate(Button x) {
				Close();
			};

		}
		Button buttonBuyTrialPay = GetChildButton("ButtonBuyTrialPay");
		TrialPayProvider tProvider = AdController.Instance.Find<TrialPayProvider> ();
		ButtonBuyFortumo = GetChildButton("ButtonBuyFortumo");
		
		bool trialpayOk = buttonBuyTrialPay!=null && tProvider!=null;
		bool fortumoOk  = ButtonBuyFortumo!=null && FortumoPlugin.Initialized;
		// This is true when at least one payment option is missing. For example, TrialPay without
		// Fortumo shrinks the title to 0.7 and moves it, and moves the TrialPay button.
		bool useCenteredTitle = !fortumoOk || !trialpayOk;

		if(useCenteredTitle){
			tk2dTextMesh text = GetChildLabel("LabelTitle");
			Transform pos = GetChildTransform("VirtualPositionTitle");
			if(text && pos){
				text.transform.localPosition = pos.localPosition;
				text.GetComponent<tk2dTextMesh>().scale = new Vector2(0.7f,0.7f);
			}
		}

		if (buttonBuyTrialPay) {
			buttonBuyTrialPay.gameObject.SetActive(trialpayOk);
		}
		if (trialpayOk){
			buttonBuyTrialPay.OnTouched += delegate(Button x){
                AdController.Instance.Find<TrialPayProvider>().ShowAd("coins", false, delegate(bool ok) {
					if (!ok){
                        Debug.LogWarning("Error opening TrialPay offerwall");
					}
				});
			};
			if(useCenteredTitle){
				Transform pos = GetChildTransform("VirtualPositionTrialPay");
				if(pos){
					buttonBuyTrialPay.transform.localPosition = pos.localPosition;
					buttonBuyTrialPay.transform.localScale    = Vector3.one;
				}
			}
		}


		if (ButtonBuyFortumo) {
			ButtonBuyFortumo.gameObject.SetActive(fortumoOk);
		}		
		if (fortumoOk)
		{
			
			ButtonBuyFortumo.OnTouched = delegate(Button x) {
				StoreController.BeginPurchase("monedas", StoreController.PaymentSystem.Fortumo,delegate(string res,StoreController.PaymentReceipt receipt){
                    if (res.Equals("completed"))
					{
						Close();
					}
				});
			};
			if(useCenteredTitle){
				Transform pos = GetChildTransform("VirtualPositionTrialPay");
				if(pos){
					ButtonBuyFortumo.transform.localPosition = pos.localPosition;
					ButtonBuyFortumo.transform.localScale    = Vector3.one;
				}
			}
		}

    }

    protected override void OnStart()
    {
        base.OnStart ();

        // Removing the handler first keeps it from being attached twice.
        gameClient.Player.OnUserVariablesUpdated -= OnUserVariablesUpdated;
        gameClient.Player.OnUserVariablesUpdated += OnUserVariablesUpdated;

        // This fills the labels now instead of waiting for a change.
        OnUserVariablesUpdated (false);

        if (!GameController.Instance.Client.ShowPubli) {
			// hide ads label
			GetChildLabel("LabelAds").Map(label => {
				label.gameObject.SetActive(false);
			});
		}
    }
	
	protected override void OnDie ()
	{
		gameClient.Player.OnUserVariablesUpdated -= OnUserVariablesUpdated;	
		
		base.OnDie();
	}

	private void OnUserVariablesUpdated (bool animate)
	{
        if (storeType == 0)
        {
            tk2dTextMesh title = GetChildLabel("LabelTitle");
            if (title)
            {
                title.text = Locales.GetInstance().Get("PopupStore.title1");
            }
            tk2dTextMesh labelActualBalance = GetChildLabel("LabelActualBalanceValue");
            if (labelActualBalance)
            {
                labelActualBalance.text = gameClient.Player.UserVariables.Coins.ToStringLocale();
            }
            tk2dSprite actualBalanceSprite = GetChildSprite("SpriteActualBalanceIcon");
            if (actualBalanceSprite)
            {
                actualBalanceSprite.SetSprite("moneda");
            }
        }
        else if (storeType == 1)
        {
            if (ButtonBuyFortumo) ButtonBuyFortumo.gameObject.SetActive(false);
            GetChildLabel("LabelTitle").text = Locales.GetInstance().Get("PopupStore.title2");
            GetChildLabel("LabelActualBalanceValue").text = gameClient.Player.UserVariables.Credits.ToStringLocale();
            GetChildSprite("SpriteActualBalanceIcon").SetSprite("creditos");
        }

	}
	
	public virtual void Init (ISFSArray packs)
	{		
		DrawBands(packs);
        if (storeType == 0)
        {
            // Only a coin store chains to PopupFreeCoins when it closes; a credit store simply
            // closes.
            OnClosed += delegate {
                OpenPopup<PopupFreeCoins>();
            };
        }

	}

    void DrawBands(ISFSArray packs) {
        storeType = 0;
        int i = 0;
        // There is one slot per child transform, and slots beyond the pack count stay empty.
        foreach (Transform pos in transform.FindChild("VirtualBandsList")) {
            if (packs.Size() > i) {
                GameObject item = InstantiateObject(StoreBandWidget, pos.transform);
                item.transform.position = pos.gameObject.transform.position;
                StoreBandWidget band = item.GetComponent<StoreBandWidget>();
                // Packs are read from the end: with 3 packs, the first slot gets index 2 and the
                // third gets index 0.
                ISFSObject packData = packs.GetSFSObject(packs.Size() - i - 1);
                band.Init(packData, i + 1);
                i++;
                // This is overwritten for every drawn pack, so the value kept is that of the last
                // pack drawn.
                storeType = packData.GetByte("currencyType");
            }
        }
		
		// The labels are refreshed again because storeType may have changed from its default while
		// drawing.
		OnUserVariablesUpdated (false);
    }
}
