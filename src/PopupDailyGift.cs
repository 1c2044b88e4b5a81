/*
 * Shows gift widgets for one reward type: OnAwake collects every DailyGiftWidget below the popup
 * and wires the close button, and Init sets a title for the type and hands each widget its
 * matching benefit.
 */
using System.Collections.Generic;
using UnityEngine;
using TaldaRio;
using Sfs2X.Entities.Data;

public class PopupDailyGift : Popup
{
	List<Benefit> benefits;
	List<DailyGiftWidget> itemsToShow;
	tk2dTextMesh titleLabel;

	public PopupDailyGift() : base()
	{
	}
	
	protected override void OnAwake ()
	{
		base.OnAwake ();
		itemsToShow = GetAllChildrenWidget<DailyGiftWidget>(gameObject);
		titleLabel = GetChildLabel ("LabelTitle");
		GetChildButton ("ButtonClose").OnTouched = delegate { Close(); };
	}
	
	public void Init(ISFSArray _benefits, DailyGiftWidget.RewardType type)
	{
		// A type not listed here leaves the title text unchanged.
		switch (type) {
			case DailyGiftWidget.RewardType.FBLogin:
				titleLabel.text = Locales.Instance.Get("PopupDailyGift.FbLogin");
			break;
			case DailyGiftWidget.RewardType.InviteFriends:
				titleLabel.text = Locales.Instance.Get("PopupDailyGift.InviteFriends");
			break;
			case DailyGiftWidget.RewardType.LoginGoogle:
				titleLabel.text = "Conecta con google para recibir el regalo elegido";
			break;
			case DailyGiftWidget.RewardType.Permissions:
				titleLabel.text = Locales.Instance.Get("PopupDailyGift.Permissions");
			break;
			case DailyGiftWidget.RewardType.Share:
				titleLabel.text = Locales.Instance.Get("PopupDailyGift.Share");
			break;
			case DailyGiftWidget.RewardType.Video:
				titleLabel.text = Locales.Instance.Get("PopupDailyGift.Video");
			break;
		}

		// Converts the server array into Benefit objects; widget i receives benefit i, so the two
		// counts need not match.
		benefits = SFSObjectWrapper<Benefit>.CreateFromArray(_benefits);
		// Widgets beyond the benefits received stay as they are.
		for (int i = 0; i < itemsToShow.Count && i < benefits.Count; ++i) {
			itemsToShow[i].Init(benefits[i], type);
		}
	}
}
