/*
 * Builds one store pack row from server data. The pack position sets the band color and badge: 1
 * is best offer, 3 is top seller, and any other position gets a plain band. The row then shows the
 * currency image, the bonus amount, an optional multiplier label, and a buy button bound to the
 * pack's payment id.
 */
using TaldaRio;
using TaldaRio.Extensions;
using Sfs2X.Entities.Data;
using System;
using UnityEngine;

public class StoreBandWidget : WidgetContainer
{
	public virtual void Init(ISFSObject pack, int pos)
	{
		base.GetChildSprite("SpriteGiftBg").gameObject.SetActive(false);
		if (pos == 1)
		{
			base.GetComponent<tk2dSprite>().SetSprite("fila_verde");
			base.GetChildSprite("SpriteBestValue").SetSprite("estrella_mejor-oferta");
			base.GetChildLabel("LabelBestValue").text = PersistentSingleton<Locales, HideInHierarchy>.GetInstance().Get("PopupStore.bestOffer", new object[0]);
		}
		else if (pos == 3)
		{
			base.GetComponent<tk2dSprite>().SetSprite("fila_naranja");
			base.GetChildSprite("SpriteBestValue").SetSprite("estrella_ma\u0081s-vendido");
			base.GetChildLabel("LabelBestValue").text = PersistentSingleton<Locales, HideInHierarchy>.GetInstance().Get("PopupStore.topSeller", new object[0]);
		}
		else
		{
			base.GetComponent<tk2dSprite>().SetSprite("fila_gris");
			base.GetChildSprite("SpriteBestValue").gameObject.SetActive(false);
		}
		// A non-zero currencyType picks the credits image and zero picks coins, with pos appended,
		// for example creditos2.
		base.GetChildSprite("SpriteImage").SetSprite((pack.GetByte("currencyType") != 0) ? ("creditos" + pos) : ("monedas" + pos));
		int @int = pack.GetInt("amount");
		int num = @int;
		// The discount is a short percentage; a missing discount counts as 0 and hides the bonus
		// label.
		int num2 = pack.ContainsKey("discount") ? pack.GetShort("discount") : 0;
		tk2dTextMesh childLabel = base.GetChildLabel("LabelFreeValue");
		if (num2 == 0)
		{
			childLabel.gameObject.SetActive(false);
		}
		else
		{
			// The amount is cut by the percentage. At 1000 or more it is rounded to a multiple of
			// 10 raised to (rounded log10 minus 1). LabelValue shows the result and the bonus
			// label shows the difference. Example: amount 12000 with discount 15 gives 10200,
			// log10 rounds to 4, the step is 1000, so 10000 is shown with "+ 2000".
			num -= @int * num2 / 100;
			if (num >= 1000)
			{
				int num3 = Convert.ToInt32(Mathf.Pow(10f, (float)(Mathf.RoundToInt(Mathf.Log10((float)num)) - 1)));
				num = Mathf.RoundToInt((float)num / num3) * num3;
			}
			int num4 = @int - num;
			childLabel.text = "+ " + num4.ToStringLocale();
		}
		int num5 = pack.ContainsKey("multiplier") ? pack.GetInt("multiplier") : 0;
		tk2dTextMesh childLabel2 = base.GetChildLabel("LabelOldValue");
		if (num5 == 0)
		{
			childLabel2.gameObject.SetActive(false);
			base.GetChildSprite("Sprite2x1").gameObject.SetActive(false);
		}
		else
		{
			// Integer division of the reduced amount, so 10000 with multiplier 2 shows 5000 and
			// "2X1".
			int num4 = num / num5;
			childLabel2.text = num4.ToStringLocale();
			base.GetChildLabel("Label2x1").text = num5.ToString() + "X1";
		}
		base.GetChildLabel("LabelValue").text = num.ToStringLocale();
		TaldaRio.Button childButton = base.GetChildButton("ButtonBuy");
		tk2dTextMesh childLabel3 = childButton.GetChildLabel("LabelPrice");
		// Without a paymentUid, the buy button gets no handler and the price label is left as it
		// was.
		if (pack.ContainsKey("paymentUid"))
		{
			string paymentUid = pack.GetUtfString("paymentUid");
			childButton.OnTouched = delegate (TaldaRio.Button x)
			{
				StoreController.BeginPurchase(paymentUid, StoreController.PaymentSystem.Unibill, null, null, null, true);
			};
			childLabel3.text = StoreController.GetProductPriceLabel(paymentUid);
		}
	}
}
