/*
 * Lets the player send invites through each supported provider, paging the provider ID list
 * through the fixed set of buttons found under ProviderButtonsList. OnAwake caches the buttons and
 * the provider IDs once. Init must then be called to show the first page, and the top and bottom
 * buttons move the window by one page.
 */
using System.Collections.Generic;
using GetSocialSdk.Core;
using TaldaRio;
using UnityEngine;

public class PopupSmartInvites : Popup
{

	#region Private fileds

	private Transform providerButtonsRoot;
	
	private Button topButton;
	private Button bottomButton;
	
	private GetSocial getSocial;
	
	private List<SmartInvitesProviderButton> providerButtons;
	private List<string> supportedInviteProviderIds;

	private int currentListPosition;
	private int listButtonsCount;
	
	#endregion

    public PopupSmartInvites(){
    }
	
	#region Popup methods


	protected override void OnAwake() {

		base.OnAwake ();
		
		getSocial = GetSocial.Instance;
		
		providerButtonsRoot = GetChildWidget<Transform>("ProviderButtonsList");

        providerButtons = new List<SmartInvitesProviderButton> ();
		providerButtons.AddRange(providerButtonsRoot.GetComponentsInChildren<SmartInvitesProviderButton>());
		
		foreach (var btn in providerButtons) {
			btn.OnTouched += OnProviderButtonClicked;
		}
		
		// This is the page size; one page shows this many consecutive provider IDs.
		listButtonsCount = providerButtons.Count;
		
		supportedInviteProviderIds = new List<string>();
		supportedInviteProviderIds.AddRange(getSocial.GetSupportedInviteProviders());

		// Set up side buttons
		topButton = GetChildButton ("ButtonTop");
		topButton.OnTouched += delegate {
			OnTopButtonClicked ();
		};

		bottomButton = GetChildButton ("ButtonBottom");
		bottomButton.OnTouched += delegate {
			OnBottomButtonClicked();
		};
		
		GetChildButton ("ButtonClose").OnTouched += delegate {
			Close();
		};
		
	}
	
	public void Init ()
	{
		currentListPosition = 0;	
		UpdateProviderButtons();	
	}

	#endregion

	#region Private methods

	private void OnProviderButtonClicked(string providerId)
	{
		getSocial.InviteFriendsUsingProvider(providerId, null, null, null, null);
	}

	private void OnTopButtonClicked ()
	{
		currentListPosition -= listButtonsCount;
		UpdateProviderButtons();
	}

	private void OnBottomButtonClicked ()
	{
		currentListPosition += listButtonsCount;
		UpdateProviderButtons();
	}
	
	private void UpdateProviderButtons()
	{
		UpdateNavigationButtons();
		// j advances in both branches so each button keeps its slot offset. With 3 buttons and 7
		// IDs at position 6, ID 6 is shown and two buttons are hidden.
		int j = currentListPosition;
		foreach(var btn in providerButtons)
		{
			if (supportedInviteProviderIds.Count > j)
			{
				btn.gameObject.SetActive(true);
				btn.Init(supportedInviteProviderIds[j]);
				j++;
			}
			else
			{
				btn.gameObject.SetActive(false);
				j++;
			}
		}
	}
	
	private void UpdateNavigationButtons()
	{
		topButton.gameObject.SetActive(currentListPosition > 0);
		// Bottom shows only while IDs remain past this page. With 7 IDs and 3 buttons, position 3
		// shows it (7 > 6), and position 6 hides it (7 > 9 is false).
		bottomButton.gameObject.SetActive(supportedInviteProviderIds.Count > (currentListPosition + listButtonsCount));
	}
	#endregion
}
