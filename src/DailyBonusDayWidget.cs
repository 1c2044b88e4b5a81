/*
 * Fills one day tile of the daily-bonus popup from its day state, reward amount, reward type and
 * day number. typeDay 0 labels the tile as today and 1 as tomorrow; any other value hides that
 * label, and any positive value hides the check mark.
 */
using TaldaRio;
using System;
using UnityEngine;

public class DailyBonusDayWidget : Node
{
	public void updateInfo(int typeDay, int value, string priceType, int num)
	{
		tk2dTextMesh tk2dTextMesh = base.GetChildLabel("LabelDayTitle");
		tk2dTextMesh.text = PersistentSingleton<Locales, HideInHierarchy>.GetInstance().Get("PopupDailyBonus.day", new object[0]) + " " + num;
		if (typeDay > 0)
		{
			base.GetChildSprite("SpriteCheck").gameObject.SetActive(false);
		}
		// Credits get the credits icon and coins keep the tile's existing sprite. Any other type
		// shows the gift icon.
		if ("lobby.credits".Equals(priceType))
		{
			base.GetComponent<tk2dSprite>().SetSprite("item_creditos_med");
		}
		else if (!"lobby.coins".Equals(priceType))
		{
			base.GetComponent<tk2dSprite>().SetSprite("item_regalo_med");
		}
		// A zero amount hides the label instead of showing 0.
		if (value == 0)
		{
			base.GetChildLabel("LabelAmount").gameObject.SetActive(false);
		}
		if (value != 0)
		{
			base.GetChildLabel("LabelAmount").text = value.ToString();
		}
		if (typeDay == 0 || typeDay == 1)
		{
			if (typeDay == 1)
			{
				tk2dTextMesh tk2dTextMesh2 = base.GetChildLabel("LabelToday");
				tk2dTextMesh2.text = PersistentSingleton<Locales, HideInHierarchy>.GetInstance().Get("PopupDailyBonus.tomorrow", new object[0]);
				// The outline font color is set to the same color as the text, and Commit runs
				// after both the text and the color change.
				Color color = new Color(0.35f, 0.66f, 0.87f);
				tk2dTextMesh2.color = color;
				tk2dTextMesh2.GetComponent<OutlineFont>().fontColor = color;
				tk2dTextMesh2.Commit();
				return;
			}
			tk2dTextMesh tk2dTextMesh3 = base.GetChildLabel("LabelToday");
			tk2dTextMesh3.text = PersistentSingleton<Locales, HideInHierarchy>.GetInstance().Get("PopupDailyBonus.today", new object[0]);
		}
		else
		{
			base.GetChildLabel("LabelToday").gameObject.SetActive(false);
		}
	}
}
