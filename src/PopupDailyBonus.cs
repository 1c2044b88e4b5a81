/*
 * Shows the daily bonus calendar from server data and wires the accept, invite and share buttons.
 * OnAwake hooks accept, which marks the bonus as shown, collects it and closes the popup, and
 * hooks invite. InitPopup walks the server's day list, fills today's prize panel for the entry
 * carrying an "f" key, and updates one day widget per entry with a state marking earlier, current
 * and later days.
 */
using System;
using UnityEngine;
using TaldaRio;
using Sfs2X.Entities.Data;


public class PopupDailyBonus : Popup
{	
	protected TaldaRio.Button shareBut;
	protected DailyBonus bonus;

	public PopupDailyBonus () : base ()
	{
	
	}
	
	protected override void OnAwake ()
	{
		base.OnAwake ();
		
		Button butAccept = GetChildButton("ButtonAccept");
		if(butAccept != null) {
			butAccept.OnTouched += delegate (Button Button) {
				gameClient.dailyBonusShowed = true;
				gameClient.CollectDailyBonus();
				Close();
			};
		}
		
		shareBut = GetChildButton("ButtonShare");
		Button butInvite = GetChildButton("ButtonInvite");
		if(butInvite != null) {
			butInvite.OnTouched += delegate (Button Button) {
				// Opens the smart-invites popup when the GetSocial extension reports ready,
				// otherwise the plain invite-friends popup.
				if (TaldaRio.Extensions.GetSocialExt.IsGetSocialReady) {
					OpenPopup<PopupSmartInvites>(p => {
						p.Init();
					});
				} else {
					OpenPopup<PopupInviteFriends>(p => {
						p.Init(null, null, null, null);
					});
				}
			};
		}
	}
	
	public virtual void InitPopup(DailyBonus bonus) {
		this.bonus = bonus;
		
		ISFSObject rawObj = this.bonus.GetRawObject();
		ISFSArray array = rawObj.GetSFSArray("db");
		
		int state = -1;
		for (int i = 0; i < array.Size(); i++) {
			ISFSObject  bonusArrayItem = array.GetSFSObject(i);
			ISFSArray arrayB = bonusArrayItem.GetSFSArray("b");
			
			int todaysCreditsPrize = 0;
			string todaysDetail = null;
			// A day's prize and detail key come from the first entry of its "b" array; with no
			// entries the prize stays 0 and the detail null.
			if (arrayB != null && arrayB.Size() > 0) {
				ISFSObject item = arrayB.GetSFSObject(0);
				
				todaysCreditsPrize = item.GetInt("int");
				todaysDetail = item.GetUtfString("de");
			}
			
			if(bonusArrayItem.ContainsKey("f"))
			{
				tk2dSprite giftSprite = GetSprite("SpriteTodaysPrice");
				// Credits get the credits sprite and any detail other than coins gets the gift
				// sprite; coins leave the current sprite unchanged.
				if("lobby.credits".Equals(todaysDetail)) {
	                giftSprite.SetSprite("item_creditos_grande");
				} else if(!"lobby.coins".Equals(todaysDetail)) {
	                giftSprite.SetSprite("item_regalo_grande");
				}
				if (todaysCreditsPrize != 0) {
					tk2dTextMesh giftLabel = GetLabel("LabelTodaysPrice");
	                giftLabel.text = todaysCreditsPrize.ToString();
				}
				
				int numFriends = bonusArrayItem.GetInt("f");
				int creditsPerFriend = bonusArrayItem.GetInt("cf");
				
				tk2dTextMesh friendsLabel = GetLabel("LabelNumFriends");
	            friendsLabel.text = numFriends.ToString();
				
				tk2dTextMesh friendsCredits = GetLabel("LabelFriendsPrice");
	            friendsCredits.text = creditsPerFriend.ToString();
				
				tk2dTextMesh friendsTotalLabel = GetLabel("LabelFriendsTotal");
	            // The total is friends times credits per friend, e.g. 3 × 10 = 30.
	            friendsTotalLabel.text = (numFriends*creditsPerFriend).ToString();
			
				state = 0;
	
				shareBut.gameObject.SetActive(true);
				// Sharing requires a Facebook login; the post title is localized with the game
				// name and today's prize.
				shareBut.OnTouched += delegate (Button _) {
					if(CurrentScene.CheckFacebookLoginOrError("PopupSystem.FacebookShareReminder", null)) {
	    				string gameName = Locales.Instance.Get("game.presentationName");
	    				string desc = Locales.Instance.Get("PopupDailyBonus.ShareTitle", gameName, todaysCreditsPrize.ToString(), gameName);
	                    string description = Locales.Instance.Get("PopupDailyBonus.ShareDescription");
	                    FacebookController.PostFeed(desc, description, null);
	                }
				};
			}
		
			// Day widgets must be named Day1, Day2 and so on, one per entry.
			DailyBonusDayWidget currentDailyBonus = GetWidget<DailyBonusDayWidget> ("Day" + (i + 1));
			
			DebugUtils.Log("DAY: " + (i + 1) + ", " + currentDailyBonus);
			currentDailyBonus.updateInfo(state, todaysCreditsPrize, todaysDetail, (i+1));
			// State is -1 for days before the "f" entry, 0 for that day, 1 for the next and 2
			// after; with five days and "f" at index 2 the states are -1, -1, 0, 1, 2.
			if(state == 0) {
				state = 1;
			} else if(state == 1) {
				state = 2;
			}
		}
	}
}
