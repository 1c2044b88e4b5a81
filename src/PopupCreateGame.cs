/*
 * Runs the popup where the player sets up a new room: player count, game mode, the private,
 * rounds, pairs and fast options, bet size and friends to invite. OnAwake wires the buttons,
 * caches the checkboxes and hides all option panels. Init must then set the rounds flag, the
 * minimum bet and the modes before OnStart, because OnStart reads hasRounds and currentGameMode.
 * OnStart shows the available option panels and requests inventory for paid ones; replies set the
 * ownership flags. The checkbox states are shared, and CheckAndResolveNumPlayersGameModeConflicts
 * keeps player count, pairs and private consistent after each change. CreateGame buys each missing
 * paid option in turn through store.buy replies and then requests the room.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Sfs2X.Entities.Data;

using TaldaRio;
using Math = System.Math;
using TaldaRio.Extensions;
using Locales = TaldaRio.PersistentSingleton<TaldaRio.Locales, TaldaRio.HideInHierarchy>;

public class PopupCreateGame : Popup
{
	/// <summary>
	/// CreateGame saves the chosen mode index under this key, and Init reads it back.
	/// </summary>
	public const string LAST_MODE_PREF = "game.creategame.lastmode";

	/// <summary>
	/// Base id for inventory requests: private uses it, pairs uses base + 1 and fast uses base + 2,
	/// so OnReceivedInventory can tell replies apart. Current UTC ticks are positive, so the modulo
	/// gives a value from 0 to int.MaxValue - 1.
	/// </summary>
	private readonly int inventoryBaseRequestId = (int)(System.DateTime.UtcNow.Ticks % int.MaxValue);

	[System.Serializable]
	public class GameMode
	{
		public string ServerKey;
		public string LocaleKey;
		/// <summary>
		/// Only these counts get a visible checkbox, and the first one listed starts checked (see
		/// InitGameMode).
		/// </summary>
		public int[] AllowedNumPlayers = new[] {2, 3, 4};
		public bool ThreePlayersOnlyInPrivate = true;
		public bool ForcePairs = false;

		public GameMode() {}
		/// <summary>
		/// Each missing key falls back to a default. The AllowedNumPlayers fallback is {2, 3, 4},
		/// because the field initializer runs before this body.
		/// </summary>
		public GameMode(Hashtable hash)
		{
			ServerKey = hash.Get("ServerKey", string.Empty);
			LocaleKey = hash.Get("LocaleKey", string.Empty);
			AllowedNumPlayers = hash.GetList<int>("AllowedNumPlayers", new List<int>(AllowedNumPlayers)).ToArray();
			ThreePlayersOnlyInPrivate = hash.Get("ThreePlayersOnlyInPrivate", true);
			ForcePairs = hash.Get("ForcePairs", false);
		}
	}

	/// <summary>
	/// Upper bound applied to betCoins in the slider handler.
	/// </summary>
	private const int max = 500000000;

	public GameObject CreateGameFriendWidget;

	
	/// <summary>
	/// The first catalog item of each option's equipment type, or null when there is none.
	/// </summary>
	private Item privateGameItem;
	private Item pairsGameItem;
	private Item fastGameItem;

	/// <summary>
	/// Option panels in the order they were shown; SortGameConfigs reorders them and places them.
	/// </summary>
	private readonly List<Node> displayedGameOptions = new List<Node>();

	/// <summary>
	/// Display order used by SortGameConfigs; the entries match the child node names.
	/// </summary>
	static readonly string[] gameConfigOrdering = new string[] {"ImagePrivateGame", "ImagePairsGame", "ImageRoundsGame", "ImageFastGame"};

	/// <summary>
	/// True once the option is free or the player owns its item. CreateGame buys only the items
	/// whose flag is false.
	/// </summary>
	private bool hasPrivateGameItem;
	private bool hasPairsGameItem;
	private bool hasFastGameItem;

	private GameMode[] gameModes;
	private int currentGameModeIndex;

	GameMode currentGameMode { get { return gameModes[currentGameModeIndex]; } }
	
	private bool hasRounds;
	private long minCoins = 5000;
	/// <summary>
	/// Bet sent with the room request. Init starts it at minCoins, and each slider touch recomputes
	/// it.
	/// </summary>
	private long betCoins;
	
	/// <summary>
	/// Percentage of the computed slider position that DrawBet uses as the starting point.
	/// </summary>
	private int defaultSliderPercent = 10;
	
	
	// components
	private	tk2dTextMesh labelBetPrice;

	private CheckBox checkBoxPlayers2;
	private CheckBox checkBoxPlayers3;
	private CheckBox checkBoxPlayers4;
	
	private Node privateGameConfig;
	private Node roundsGameConfig;
	private Node pairsGameConfig;
	private Node fastGameConfig;

	private CheckBox checkBoxPrivateGame;
	private CheckBox checkBoxRoundsGame;
	private CheckBox checkBoxPairsGame;
	private CheckBox checkBoxFastGame;
	
	private CreateGameSlider sliderBar;

	private List<CreateGameFriendWidget> listFriends = new List<CreateGameFriendWidget>();

	private Button buttonInviteFriends;

	/// <summary>
	/// The invite button opens one of two popups, depending on whether the social extension is
	/// ready at this moment. PreloadChildren must run first, because HideGameConfigs uses the nodes
	/// it caches.
	/// </summary>
	protected override void OnAwake()
	{
		base.OnAwake();

		Button buttonClose = GetChildButton("ButtonClose");
		buttonClose.OnTouched = _ => Close();

		Button buttonCreate = GetChildButton("ButtonCreate");
		buttonCreate.OnTouched = _ => CreateGame();

		buttonInviteFriends = GetChildButton("ButtonInviteFriends");
		if(TaldaRio.Extensions.GetSocialExt.IsGetSocialReady)
		{
			buttonInviteFriends.OnTouched = _ =>
			{
				OpenPopup<PopupSmartInvites>(p => p.Init());
			};
		}
		else
		{
			buttonInviteFriends.OnTouched = _ =>
			{
				OpenPopup<PopupInviteFriends>(p => p.Init(null, null, null, null));
			};
		}

		PreloadChildren();
		HideGameConfigs();
	}
	
	/// <summary>
	/// LoadGameConfigs uses hasRounds, and InitPlayerButtonsDelegates reaches currentGameMode, so
	/// Init must have run before this.
	/// </summary>
	protected override void OnStart()
	{
		base.OnStart();

		LoadGameConfigs();

		InitPlayerButtonsDelegates();

		CurrentScene.CheckFacebookLoginOrError("PopupSystem.FacebookLoginReminder");
	}

	private void PreloadChildren()
	{
		checkBoxPlayers2 = GetChildCheckBox("CheckBoxPlayers2");
		checkBoxPlayers3 = GetChildCheckBox("CheckBoxPlayers3");
		checkBoxPlayers4 = GetChildCheckBox("CheckBoxPlayers4");

		privateGameConfig = GetChildNode("ImagePrivateGame");
		roundsGameConfig = GetChildNode("ImageRoundsGame");
		pairsGameConfig = GetChildNode("ImagePairsGame");
		fastGameConfig = GetChildNode("ImageFastGame");

		checkBoxPrivateGame = privateGameConfig.GetChildCheckBox("CheckBox");
		checkBoxRoundsGame = roundsGameConfig.GetChildCheckBox("CheckBox");
		checkBoxPairsGame = pairsGameConfig.GetChildCheckBox("CheckBox");
		checkBoxFastGame = fastGameConfig.GetChildCheckBox("CheckBox");
	}

	private void InitPlayerButtonsDelegates()
	{
		SetCheckBoxPlayersDelegate(checkBoxPlayers2);
		SetCheckBoxPlayersDelegate(checkBoxPlayers3);
		SetCheckBoxPlayersDelegate(checkBoxPlayers4);

		// Defaults to 4 players when the controller's game name is "buraco", and to 2 otherwise.
		SetNumPlayers(TaldaRio.PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.gameName == "buraco" ? checkBoxPlayers4 : checkBoxPlayers2);

		// Choosing pairs switches to 4 players by calling the 4-player checkbox's own handler,
		// which runs SetNumPlayers. With ForcePairs the pairs box is checked again, so unchecking
		// it does not last.
		checkBoxPairsGame.OnTouched += _ =>
		{
			if (!checkBoxPlayers4.IsChecked())
			{
				checkBoxPlayers4.OnTouched(checkBoxPlayers4);
			}

			if (currentGameMode.ForcePairs)
			{
				checkBoxPairsGame.Check();
			}

			CheckAndResolveNumPlayersGameModeConflicts();
		};

		checkBoxPrivateGame.OnTouched += _ =>
		{
			CheckAndResolveNumPlayersGameModeConflicts();
		};
	}

	/// <summary>
	/// Acts as a radio group: all three boxes are cleared and then the chosen one is checked, so
	/// touching the checked box leaves it checked.
	/// </summary>
	void SetNumPlayers(CheckBox checkBox)
	{
		checkBoxPlayers2.Uncheck();
		checkBoxPlayers3.Uncheck();
		checkBoxPlayers4.Uncheck();

		checkBox.Check();

		CheckAndResolveNumPlayersGameModeConflicts();
	}

	void SetCheckBoxPlayersDelegate(CheckBox checkBoxPlayer)
	{
		checkBoxPlayer.OnTouched += _ =>
		{
			SetNumPlayers(checkBoxPlayer);
		};
	}
	
	/// <summary>
	/// labelBetPrice is fetched before DrawBet, whose slider handler writes to it. The stored mode
	/// index is clamped into range; for example, a saved 5 with three modes becomes 2.
	/// </summary>
	public void Init(bool hasRounds, int minCoins, GameMode[] gameModes)
	{
		this.hasRounds = hasRounds;
		this.minCoins = minCoins;
		this.betCoins = minCoins;
		this.gameModes = gameModes;

		labelBetPrice = GetChildLabel("LabelBetPrice");

		DrawBet();
		RefreshSocialUI();

		currentGameModeIndex = gameModes == null ? 0 : Mathf.Clamp(PlayerPrefs.GetInt(LAST_MODE_PREF, 0), 0, gameModes.Length - 1);
		ApplyGameMode();
		InitGameModeConfig();
	}

	/// <summary>
	/// With a single mode, the arrows and the mode label are hidden and the create label is moved
	/// to the button's local origin.
	/// </summary>
	void InitGameModeConfig()
	{
		Button prevButton = GetChildButton("ButtonGameModePrev");
		Button nextButton = GetChildButton("ButtonGameModeNext");

		prevButton.OnTouched = _ =>
		{
			currentGameModeIndex = Utils.Mod(currentGameModeIndex - 1, gameModes.Length);
			ApplyGameMode();
		};

		nextButton.OnTouched = _ =>
		{
			currentGameModeIndex = Utils.Mod(currentGameModeIndex + 1, gameModes.Length);
			ApplyGameMode();
		};

		tk2dSprite spriteButton = GetChildButton("ButtonCreate").GetComponent<tk2dSprite>();

		if (gameModes.Length == 1)
		{
			prevButton.SetActive(false);
			nextButton.SetActive(false);

			GameObject modeLabel = spriteButton.transform.FindChild("LabelMode").gameObject;
			modeLabel.SetActive(false);

			GameObject createLabel = spriteButton.transform.FindChild("LabelCreate").gameObject;
			createLabel.transform.localPosition = Vector3.zero;
		}
	}

	/// <summary>
	/// InitGameMode first resets the player checkboxes for the new mode, and then the conflict
	/// rules and ForcePairs are applied to that fresh state. The mode label is hidden when
	/// LocaleKey is null; otherwise it shows the localized text.
	/// </summary>
	void ApplyGameMode()
	{
		// init modes
		InitGameMode();

		CheckAndResolveNumPlayersGameModeConflicts();

		GameMode mode = currentGameMode;

		if (mode.ForcePairs && checkBoxPlayers4.IsChecked())
		{
			checkBoxPairsGame.Check();
		}

		var panelModeLabel = GetChildLabel("ButtonCreate/LabelMode");

		if (mode.LocaleKey == null)
		{
			panelModeLabel.SetActive(false);
		}
		else
		{
			panelModeLabel.text = Locales.GetInstance().Get(mode.LocaleKey);
		}
	}

	/// <summary>
	/// Returns false when the count is not allowed in the mode, when 2 or 3 players are combined
	/// with pairs, or when 3 players lack private under ThreePlayersOnlyInPrivate. Any other case
	/// returns true.
	/// </summary>
	bool CheckNumPlayersGameModeConflicts(int numPlayers)
	{
		GameMode mode = currentGameMode;

		bool pairsChecked = checkBoxPairsGame.IsChecked();
		bool privateChecked = checkBoxPrivateGame.IsChecked();

		// check allowed num
		if (!mode.AllowedNumPlayers.Contains(numPlayers))
		{
			return false;
		}

		switch (numPlayers)
		{
			case 2:
				if (pairsChecked) // 2 and pairs
				{
					return false;
				}
				break;
			
			case 3:
				if (pairsChecked) // 3 and pairs
				{
					return false;
				}

				if (mode.ThreePlayersOnlyInPrivate)
				{
					if (!privateChecked)
					{
						return false;
					}
				}
				
				break;
			
			case 4:
				// all games are OK
				break;
		}

		return true;
	}

	/// <summary>
	/// Hides the three boxes, then shows each allowed count and checks only the first one listed.
	/// For example, {4, 2} shows both boxes with 4 checked. Counts other than 2, 3 and 4 are
	/// ignored.
	/// </summary>
	void InitGameMode()
	{
		checkBoxPlayers2.SetActive(false);
		checkBoxPlayers3.SetActive(false);
		checkBoxPlayers4.SetActive(false);

		var hasPreferred = false;
		
		foreach (var num in currentGameMode.AllowedNumPlayers)
		{
			if (num == 2)
			{
				checkBoxPlayers2.SetChecked(!hasPreferred);
				checkBoxPlayers2.SetActive(true);
				hasPreferred = true;
			}
			else if (num == 4)
			{
				checkBoxPlayers4.SetChecked(!hasPreferred);
				checkBoxPlayers4.SetActive(true);
				hasPreferred = true;
			}
			else if (num == 3)
			{
				checkBoxPlayers3.SetChecked(!hasPreferred);
				checkBoxPlayers3.SetActive(true);
				hasPreferred = true;
			}
		}
	}

	/// <summary>
	/// Four players under ForcePairs checks pairs, and any other count clears pairs. Three players
	/// under ThreePlayersOnlyInPrivate checks private. Private is never unchecked here. If no count
	/// is checked, FindNumPlayers returns 0 and pairs is cleared.
	/// </summary>
	void CheckAndResolveNumPlayersGameModeConflicts()
	{
		var numPlayers = FindNumPlayers();

		if (numPlayers == 4 && currentGameMode.ForcePairs)
		{
			checkBoxPairsGame.Check();
		}

		if (numPlayers != 4 && checkBoxPairsGame.IsChecked())
		{
			checkBoxPairsGame.Uncheck();
		}

		if (numPlayers == 3 && currentGameMode.ThreePlayersOnlyInPrivate)
		{
			checkBoxPrivateGame.Check();
		}
	}

	void UpdatePanelPlayers()
	{

	}
	
	/// <summary>
	/// The rounds price and currency are always hidden, because rounds has no store item.
	/// </summary>
	void HideGameConfigs()
	{
		privateGameConfig.gameObject.SetActive(false);
		roundsGameConfig.gameObject.SetActive(false);
		pairsGameConfig.gameObject.SetActive(false);
		fastGameConfig.gameObject.SetActive(false);

		roundsGameConfig.GetChildLabel("LabelPrice").gameObject.SetActive(false);
		roundsGameConfig.GetChildSprite("SpriteCurrency").gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Private, pairs and fast are each handled the same way. If the option is free, its panel is
	/// shown, marked as owned and its price is hidden. Otherwise the panel appears only when a
	/// catalog item exists, and an inventory request is sent to learn whether the player already
	/// owns it.
	/// </summary>
	private void LoadGameConfigs()
	{
		var itemsByEquipmentType = gameClient.ItemsByEquipmentType;
		privateGameItem = itemsByEquipmentType.GetOrDefault("lobby.private.game").NullToEmpty().FirstOrDefault();
		
		pairsGameItem = itemsByEquipmentType.GetOrDefault("lobby.pair.game").NullToEmpty().FirstOrDefault();

		fastGameItem = itemsByEquipmentType.GetOrDefault("lobby.fast.game").NullToEmpty().FirstOrDefault();

		if(hasRounds)
		{
			AddGameConfig(roundsGameConfig);
		}

		if (gameClient.FreePrivateGame)
		{
			AddGameConfig(privateGameConfig);

			hasPrivateGameItem = true;

			privateGameConfig.GetChildLabel("LabelPrice").gameObject.SetActive(false);
			privateGameConfig.GetChildSprite("SpriteCurrency").gameObject.SetActive(false);
		}
		else 
		{
			if(privateGameItem != null)
			{
				AddGameConfig(privateGameConfig);

				RequestInventory(privateGameItem, inventoryBaseRequestId);
			}
		}

		if(gameClient.FreePairsGame)
		{
			AddGameConfig(pairsGameConfig);

			hasPairsGameItem = true;
			
			pairsGameConfig.GetChildLabel("LabelPrice").gameObject.SetActive(false);
			pairsGameConfig.GetChildSprite("SpriteCurrency").gameObject.SetActive(false);
		}
		else
		{
			if(pairsGameItem != null)
			{
				AddGameConfig(pairsGameConfig);
				
				RequestInventory(pairsGameItem, inventoryBaseRequestId + 1);
			}
		}

		if (gameClient.FreeFastGame)
		{
			AddGameConfig(fastGameConfig);

			hasFastGameItem = true;

			fastGameConfig.GetChildLabel("LabelPrice").gameObject.SetActive(false);
			fastGameConfig.GetChildSprite("SpriteCurrency").gameObject.SetActive(false);
		}
		else
		{
			if (fastGameItem != null)
			{
				AddGameConfig(fastGameConfig);

				RequestInventory(fastGameItem, inventoryBaseRequestId + 2);
			}
		}

		SortGameConfigs();
	}

	protected override void RegisterServerCommands()
	{
		base.RegisterServerCommands();

		SubscribeToServerExtension("store.inventory", OnReceivedInventory);
	}

	void AddGameConfig(Node configNode)
	{
		displayedGameOptions.Add(configNode);
		configNode.gameObject.SetActive(true);
	}
	
	/// <summary>
	/// Panels are sorted by their index in gameConfigOrdering, and the i-th panel is moved to
	/// GameConfigVirtualPosition{i}. For example, with only private and fast shown, private goes to
	/// position 0 and fast to position 1.
	/// </summary>
	void SortGameConfigs()
	{
		displayedGameOptions.Sort((n1, n2) => System.Array.IndexOf(gameConfigOrdering, n1.name) -
												System.Array.IndexOf(gameConfigOrdering, n2.name));
		
		for(int i = 0; i < displayedGameOptions.Count; i++)
		{
			Node n = displayedGameOptions[i];
			
			Transform t = GetChildTransform("GameConfigVirtualPosition" + i);
			n.transform.localPosition = t.localPosition;
		}
	}

	/// <summary>
	/// Replies whose id matches none of the three offsets are ignored.
	/// </summary>
	void OnReceivedInventory(ISFSObject obj)
	{
		Inventory inventory = new Inventory(obj);
		if(inventory.RequestId == inventoryBaseRequestId)
		{
			UpdateConfigItem(privateGameConfig, privateGameItem, inventory);
		}
		if(inventory.RequestId == inventoryBaseRequestId + 1)
		{
			UpdateConfigItem(pairsGameConfig, pairsGameItem, inventory);
		}
		if(inventory.RequestId == inventoryBaseRequestId + 2)
		{
			UpdateConfigItem(fastGameConfig, fastGameItem, inventory);
		}
	}

	/// <summary>
	/// A request is sent only when the item has a scope and exactly one equipment type; any other
	/// item is logged instead.
	/// </summary>
	void RequestInventory(Item sample, int requestId)
	{
		var scope = sample.Scope;
		var equipmentTypes = sample.EquipmentTypes;
		if (scope != null && equipmentTypes.Length == 1)
		{
			gameClient.RequestInventory(scope.Value, equipmentTypes[0], requestId);
		}
		else
		{
			Debug.Log("RequestInventory: Not the item you're looking for: " + sample.GetDump());
		}
	}

	/// <summary>
	/// An inventory entry matches when its first equipment type equals the sample's. If one
	/// matches, the matching ownership flag is set and the price is hidden. Otherwise the price is
	/// shown in credits or coins according to the global flag, and a null cost shows as 0.
	/// </summary>
	void UpdateConfigItem(Node configNode, Item sample, Inventory inventory)
	{
		InventoryItem item = inventory.Items.Find(entry => sample.EquipmentTypes[0].Equals(entry.Item.EquipmentTypes[0]));

		if(item != null)
		{
			if(sample.Equals(privateGameItem))
				hasPrivateGameItem = true;
			if(sample.Equals(pairsGameItem))
				hasPairsGameItem = true;
			if(sample.Equals(fastGameItem))
				hasFastGameItem = true;
		}

		tk2dTextMesh label = configNode.GetChildLabel("LabelPrice");
		tk2dSprite currency = configNode.GetChildSprite("SpriteCurrency");

		if(item == null)
		{
			bool preferCredit = GameController.GetGlobalFlag("game.create_game_items_prefer_credits", false);

			int coins = 0, credits = 0;
			if(sample.CostCoins != null)
				coins = (int)sample.CostCoins;
			if(sample.CostCredits != null)
				credits = (int)sample.CostCredits;
			
			label.text = preferCredit ? credits.ToString() : coins.ToString();
			currency.SetSprite(preferCredit ? "credits" : "coin");
		}
		else
		{
			label.gameObject.SetActive(false);
			currency.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// With no friends, the right panel is hidden and a no-buddies message is shown. Otherwise the
	/// panel and invite button are shown, the disconnected panel is hidden and the friend widgets
	/// are rebuilt.
	/// </summary>
	public void RefreshSocialUI()
	{
		if (this.gameClient.Player.Friends.Count == 0)
		{
			transform.FindChild("PanelRight").gameObject.SetActive(false);
			
			GetChildLabel("LabelNoFriends").text = Locales.GetInstance().Get("PopupCreateGame.noBuddies");
		}
		else
		{
			transform.FindChild("PanelRight").gameObject.SetActive(true);
			buttonInviteFriends.gameObject.SetActive(true);

			transform.FindChild("PanelRightDisconnected").gameObject.SetActive(false);
			

			DrawFriends();
		}
	}
	
	private void DrawBet()
	{
		sliderBar = this.GetChildWidget<CreateGameSlider>("BgProgressBar");
		
		long userCoins = this.gameClient.Player.UserVariables.Coins;

		// Maps the player's coins onto a slice index in bands. For example, with minCoins 1000 and
		// 50000 coins, the first band gives 50 - 1 = 49.
		long percent = 
			userCoins < minCoins * 100 ? userCoins / minCoins - 1 :
				userCoins < minCoins * 180 ? (userCoins - minCoins * 20) / (minCoins * 2) + 20 - 1:
					userCoins < minCoins * 660 ? (userCoins - minCoins * 60) / (minCoins * 10) + 40 - 1:
						userCoins < minCoins * 1060 ? (userCoins - minCoins * 260) / (minCoins * 20) + 60 - 1:
							userCoins < minCoins * 4460 ? (userCoins - minCoins * 660) / (minCoins * 200) + 80 - 1:
								99;
		
		sliderBar.Init((int)percent);

		// The slice number starts at 1. Each band applies only when the player's coins reach its
		// threshold and the slice is past the band's start. For example, with minCoins 1000 and a
		// rich player, slice 30 gives 20000 + 10 * 2000 = 40000. Slice 100 bets all the player's
		// coins. The result is raised to at least MinCoinsGame and capped at max.
		sliderBar.OnTouchedDelegate += (CreateGameSlider slider) =>
		{
			int closestSlice = slider.GetClosestSlice() + 1;
			this.betCoins =

				userCoins < minCoins * 100 || closestSlice <= 20 ? closestSlice * minCoins :
					userCoins < minCoins * 180 || closestSlice <= 40 ? minCoins * 20 + (closestSlice - 20) * (minCoins * 2):
						userCoins < minCoins * 660 || closestSlice <= 60 ? minCoins * 60 + (closestSlice - 40) * (minCoins * 10):
							userCoins < minCoins * 1060 || closestSlice <= 80 ? minCoins * 260 + (closestSlice - 60) * (minCoins * 20):
								userCoins < minCoins * 4460 || closestSlice <= 99 ? minCoins * 660 + (closestSlice - 80) * (minCoins * 200) :
									userCoins;
			this.betCoins = Math.Max((long)gameClient.MinCoinsGame,betCoins);
			if (this.betCoins > max)
				this.betCoins = max;
			labelBetPrice.text = this.betCoins.ToString();
		};

		// percent
		sliderBar.MoveToClosestPosition((int)System.Math.Round((float)(percent * (long)this.defaultSliderPercent / 100)));
	}

	/// <summary>
	/// Previous widgets are destroyed first. Then one widget is created per slot under
	/// VirtualListFriends until the friends run out; friends beyond the number of slots get no
	/// widget.
	/// </summary>
	private void DrawFriends()
	{
		for (int i = 0; i < listFriends.Count; i++)
		{
			CreateGameFriendWidget friend = listFriends[i];
			listFriends[i] = null;
			Destroy(friend.gameObject);
		}

		listFriends.Clear();

		int j = 0;
		
		foreach(Transform t in transform.FindChild("PanelRight").FindChild("VirtualListFriends"))
		{
			if (j >= this.gameClient.Player.Friends.Count)
			{
				break;
			}
			
			GameObject g = InstantiateObject(this.CreateGameFriendWidget, t);
			g.transform.position = t.gameObject.transform.position;
			CreateGameFriendWidget w = g.GetComponent<CreateGameFriendWidget>();

			w.Init(this.gameClient.Player.Friends[j], defaultZ);

			listFriends.Add(w);

			j++;
		}


		GetChildLabel("LabelDisconnectedFriends").text = Locales.GetInstance().Get("PopupCreateGame.online", GetNumDisconnectedFriends());
	}
	
	private void CreateGame()
	{
		this.OpenPopup<PopupLoading>(p => p.SetText(Locales.GetInstance().Get("PopupLoading.creatingGame")), null, "PopupCreatingGame");

		// A paid option counts only when its item exists (private also when it is free), because a
		// checked box whose item is missing would otherwise be sent. Rounds has no item and is taken
		// from the box alone.
		bool privateGame = (privateGameItem != null || gameClient.FreePrivateGame) && checkBoxPrivateGame.IsChecked();
		bool roundsGame = checkBoxRoundsGame.IsChecked();
		bool pairsGame = pairsGameItem != null && checkBoxPairsGame.IsChecked();
		bool fastGame = fastGameItem != null && checkBoxFastGame.IsChecked();
		
		// Friend selections are read now, before any purchase round-trip.
		string[] invitees = GetFriendsChecked();
		
		int numPlayers = GetNumPlayers();

		bool useCredits = GameController.GetGlobalFlag("game.create_game_items_prefer_credits", false);
		// Buys the first checked option that is not yet owned. Only when none is missing does it
		// request the room, sending the mode's server key only when more than one mode exists.
		System.Action step = delegate()
		{
			if(privateGame && !hasPrivateGameItem)
			{
				gameClient.RequestStoreBuy(privateGameItem, useCredits ? CurrencyType.Credits : CurrencyType.Coins);
			}
			else if(pairsGame && !hasPairsGameItem)
			{
				gameClient.RequestStoreBuy(pairsGameItem, useCredits ? CurrencyType.Credits : CurrencyType.Coins);
			}
			else if (fastGame && !hasFastGameItem)
			{
				gameClient.RequestStoreBuy(fastGameItem, useCredits ? CurrencyType.Credits : CurrencyType.Coins);
			}
			else
			{
				if (gameModes.Length == 1)
				{
					gameClient.RequestNewRoom (numPlayers, betCoins, privateGame, roundsGame, pairsGame, fastGame, invitees, null);
				}
				else
				{
					gameClient.RequestNewRoom(numPlayers, betCoins, privateGame, roundsGame, pairsGame, fastGame, invitees, currentGameMode.ServerKey);
				}
			}
		};

		// Each purchase reply marks the bought item as owned and runs step again, so purchases
		// chain one after another until the room request is sent.
		SubscribeToServerExtension("store.buy", delegate(ISFSObject obj) {
			int itemId = obj.GetInt("id");
			if(privateGameItem != null && itemId == privateGameItem.Id)
				hasPrivateGameItem = true;
			if(pairsGameItem != null && itemId == pairsGameItem.Id)
				hasPairsGameItem = true;
			if(fastGameItem != null && itemId == fastGameItem.Id)
				hasFastGameItem = true;
			
			step();
		});

		PlayerPrefs.SetInt(LAST_MODE_PREF, currentGameModeIndex);

		step();
		// A remembered play-now key that differs from this mode's server key is deleted.
		if (PlayerPrefs.HasKey("lobby.playnow.remember") && !currentGameMode.ServerKey.Equals(PlayerPrefs.GetString("lobby.playnow.remember")))
		{
			PlayerPrefs.DeleteKey("lobby.playnow.remember");
		}
	}

	private void OpenNotEnoughCoins()
	{
		this.OpenPopup<PopupSystem> (p => p.Init (Locales.GetInstance ().Get ("PopupSystem.ErrorMessage.2"), 2, null, false, null, true));
	}

	/// <summary>
	/// When pairs is checked the result is always 4. Otherwise it is the first checked count among
	/// 2, 3 and 4, or 2 when none is checked. FindNumPlayers ignores pairs and returns 0 in that
	/// case.
	/// </summary>
	private int GetNumPlayers()
	{
		return !checkBoxPairsGame.IsChecked() ?
					(!checkBoxPlayers2.IsChecked() ?
						!checkBoxPlayers3.IsChecked() ? !checkBoxPlayers4.IsChecked() ? 2 : 4 : 3 :
					2) :
				4;
	}

	private int FindNumPlayers()
	{
		if (checkBoxPlayers2.IsChecked())
		{
			return 2;
		}
		if (checkBoxPlayers3.IsChecked())
		{
			return 3;
		}
		if (checkBoxPlayers4.IsChecked())
		{
			return 4;
		}
		return 0;
	}

	/// <summary>
	/// Adds to the bet the coin cost of each checked option whose item is not owned; a null cost
	/// counts as 0.
	/// </summary>
	private long GetTotalCost()
	{
		long total = betCoins;
		if(checkBoxPrivateGame.IsChecked() && !hasPrivateGameItem)
			total += privateGameItem.CostCoins == null ? 0 : (int)privateGameItem.CostCoins;
		if(checkBoxPairsGame.IsChecked() && !hasPairsGameItem)
			total += pairsGameItem.CostCoins == null ? 0 : (int)pairsGameItem.CostCoins;
		if (checkBoxFastGame.IsChecked() && !hasFastGameItem)
			total += fastGameItem.CostCoins == null ? 0 : (int)fastGameItem.CostCoins;
		return total;
	}

	/// <summary>
	/// The array is sized to the number of selected widgets and filled with their nicknames in list
	/// order.
	/// </summary>
	private string[] GetFriendsChecked()
	{
		string[] invitees = new string[GetNumFriendsChecked()];

		int i = 0;
		
		foreach (var friend in listFriends)
		{
			if (friend.IsSelected())
			{
				invitees[i] = friend.GetNickname();
				i++;
			}
		}

		return invitees;
	}

	private int GetNumFriendsChecked()
	{
		return listFriends.Count(friend => friend.IsSelected());
	}

	private int GetNumDisconnectedFriends()
	{
		return this.gameClient.Player.Friends.Count(friend => !friend.Online);
	}
}
