/*
 * Receives lobby chat messages from the "lobby.message" server event, runs them past the
 * subscribed validators and appends them under a lock to a capped list, which Update drains one
 * entry at a time whenever no animation lockout is active. Each drained message becomes a bubble
 * in a scrolling full-chat holder, and the newest of a batch also becomes a toast bubble that
 * slides in and expires. The button only sets a request flag; Update performs the actual switch
 * between the rolled state (toast only) and the unrolled state (full list, input field, dim
 * backdrop), and only after pending messages are displayed. OnAwake finds the template and child
 * widgets, and OnStart lays them out against the corner menu and roll button, so OnAwake must run
 * first. Typed text is sent through the game client and is not added to the list here.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using TaldaRio;
using TaldaRio.Extensions;
using Sfs2X.Entities.Data;
using UnityEngine;

/// <summary>
/// This widget represents the server-dependent lobby chat.
/// </summary>
public class WidgetChat : Widget
{
	#region Structs and Delegate

	/// <summary>
	/// Logged chat message.
	/// </summary>
	public struct LoggedChatMessage
	{
		public string Message;
		public string SenderName;
		/// <summary>
		/// Compared with the local player's id in SpawnMessage to choose own-message colour, side
		/// and mirroring.
		/// </summary>
		public long SenderID;
		/// <summary>
		/// Read from index 1 of the server's message array.
		/// </summary>
		public string Locale;
		/// <summary>
		/// True when the server location "z" is missing or equals "LOBBY".
		/// </summary>
		public bool IsLobbyMessage;
		/// <summary>
		/// Black unless the message carries a "lobby.chat.color" argument.
		/// </summary>
		public Color TextColor;
	}

	/// <summary>
	/// Delegate used for validation of a message.
	/// </summary>
	/// <returns><c>true</c>, if valid message condition is fulfilled, <c>false</c> otherwise.</returns>
	public delegate bool OnCheckValidMessageDelegate(LoggedChatMessage msg, String chatLocale);
	
	/// <summary>
	/// Delegate used for notification of message update.
	/// </summary>
	public delegate void OnMessagesUpdatedDelegate(WidgetChat chat);
	#endregion

	#region Chat look
	public GameObject chatPrefab;
	private GameObject chatInstance;
	private Transform chatRoot;
	/// <summary>
	/// Seconds a toast stays in place after sliding in, before it slides away and is destroyed.
	/// </summary>
	public float LastChatMessageLifeTime = 5; // Seconds
	/// <summary>
	/// Assigned from the scene's RightCornerMenu in OnStart; its bounds anchor avatar positions and
	/// bubble widths.
	/// </summary>
	CornerMenu LeftCornerMenu;

	/// <summary>
	/// Colour of the single backdrop pixel; the sprite's alpha starts at 0 and is faded in and out
	/// on toggle.
	/// </summary>
	public Color DimColor = new Color(0.9529412f, 0.9529412f, 0.9529412f, 0.7764706f);

	/// <summary>
	/// Background colour for bubbles whose SenderID differs from the local player's id.
	/// </summary>
	private readonly Color otherBoxColor = new Color (166f/255f, 230f/255f, 1f, 255f);
	/// <summary>
	/// Background colour for bubbles sent by the local player.
	/// </summary>
	private readonly Color ownBoxColor = new Color (174f/255f, 236f/255f, 169f/255f, 255f);
	#endregion

	/// <summary>
	/// Event fired on any logic depending on the valdity of a message.
	/// </summary>
	public event OnCheckValidMessageDelegate OnCheckValidMessage;

	/// <summary>
	/// Called on any logic when available chat messages are updated.
	/// </summary>
	public OnMessagesUpdatedDelegate OnMessagesUpdated;

	/// <summary>
	/// Gets the number of unread messages. Every new message is considered as unread until the user opens the chat.
	/// </summary>
	/// <value>The unread messages.</value>
	public int UnreadMessages { get; private set; }
	/// <summary>
	/// Gets a value indicating whether this <see cref="WidgetChat"/> is unrollered. When true, the messages are completely shown.
	/// </summary>
	/// <value><c>true</c> if this instance is unrollered; otherwise, <c>false</c>.</value>
	public bool IsChatUnrolled { get; private set; }

	/// <summary>
	/// Gets the current message box.
	/// </summary>
	/// <value>The current message box.</value>
	public GameObject CurrentMessageBox { get; private set; }

	/// <summary>
	/// The cached messages.
	/// </summary>
	private List<LoggedChatMessage> cachedMessages = new List<LoggedChatMessage>();
	
	/// <summary>
	/// When the list grows past this count, UpdateMessageList drops the oldest entry and destroys
	/// one full-chat bubble.
	/// </summary>
	public int maxNumberCachedMessages = 20;

	/// <summary>
	/// The queued messages. These messages are waiting to be displayed when the user opens the chat window
	/// </summary>
	public FixedSizedQueue<LoggedChatMessage> queuedMessages { get; private set; }
	/// <summary>
	/// Read only in OnAwake to size queuedMessages, so later changes have no effect.
	/// </summary>
	private int queuedMessagesSize = 50;

	/// <summary>
	/// Player's saved chat locale, falling back to the current game locale, mapped through
	/// LocaleCodeChat; passed to every validator.
	/// </summary>
	public string ChatLocale {
		get {
			string locale = PlayerPrefs.GetString("game.chat.locale", PersistentSingleton<Locales, HideInHierarchy>.Instance.LocaleCode);
			return LocaleCodes.LocaleCodeChat(locale);
		}
	}

	#region Chat widgets
	/// <summary>
	/// Added to Node.openWidgetContainers while the chat is unrolled and removed when it is rolled
	/// back.
	/// </summary>
	private WidgetContainer container;
	private Button chatUnrollButton;
	private GameObject dimBackdrop;
	private GameObject fullChatHolder;

	/// <summary>
	/// Stays null when no "ChatBoxTemplate" child exists, which disables Update, message handling
	/// and list updates.
	/// </summary>
	private GameObject messageTemplate;
	private Transform boxTemplate;

	private TextField chatInputField;
	private Transform chatInputFieldBG;
	private ScrollZone chatScrollZone;
	#endregion

	/// <summary>
	/// World x for avatars of other players' messages, just right of the corner menu.
	/// </summary>
	float avatarLeftPos;
	/// <summary>
	/// World x for avatars of own messages, just left of the roll button.
	/// </summary>
	float avatarRightPos;
	/// <summary>
	/// Template's local y; a toast slides up from 200 units below this value to it.
	/// </summary>
	float currentMessageBoxOutPosition;

	/// <summary>
	/// Resting local x of the input field; it is moved 2000 units left before sliding in.
	/// </summary>
	float chatInputOutPosition;
	
	/// <summary>
	/// Resting local x of the full-chat holder, which is zero because the holder is created at the
	/// local origin.
	/// </summary>
	float fullChatOutPosition;

	/// <summary>
	/// Captured in OnStart before the button is pushed below the corner menu; restored on unroll.
	/// </summary>
	private int rollButtonRolledSortingOrder;
	private int chatLabelRolledSortingOrder;
	
	/// <summary>
	/// Index in cachedMessages of the next message to display; decremented when the oldest entry is
	/// removed so it keeps pointing at the same message.
	/// </summary>
	private int lastMessageDone;
	/// <summary>
	/// Set by RequestToggleFullChat and consumed by Update only once no messages are pending.
	/// </summary>
	private bool requestedRoll;
	/// <summary>
	/// Realtime of the last toggle or list update; Update does nothing for rollTime seconds after
	/// it.
	/// </summary>
	private float lastUITransitionTime;

	/// <summary>
	/// When true, the roll button is visible only while unrolled and toasts are destroyed as soon
	/// as they are created.
	/// </summary>
	public bool HideMiniChat;
	
	/// <summary>
	/// Duration of slide and rotate animations, and of the lockout applied by IsUpdatingUI.
	/// </summary>
	float rollTime = 0.35f;

	/// <summary>
	/// Set in OnStart; when false, messages located in "LOBBY" are dropped on arrival.
	/// </summary>
	private bool registerLobbyChat;

	protected override void OnAwake()
	{
		base.OnAwake();

		// Spawn chat ui system here
		if(chatInstance == null && chatPrefab != null)
		{
			// With a prefab, the UI is instantiated under this widget and searched there;
			// otherwise children are searched directly under this transform.
			chatInstance = Instantiate(chatPrefab) as GameObject;
			chatInstance.transform.parent = transform;
			chatInstance.transform.localPosition = Vector3.zero;
			chatRoot = chatInstance.transform;
		}
		else
		{
			chatRoot = transform;
		}

		container = gameObject.AddComponent<WidgetContainer>();

		IsChatUnrolled = false;

		// Without this template the component is disabled, so no messages are ever drawn.
		boxTemplate = chatRoot.FindChild("ChatBoxTemplate");
		if(boxTemplate != null)
		{
			messageTemplate = boxTemplate.gameObject;
			currentMessageBoxOutPosition = messageTemplate.transform.localPosition.y;

			// Chat unroll button
			chatUnrollButton = GetChildButton("ChatRollButton");
			// Touch only flags a request; Update performs the toggle once the transition lockout
			// and pending messages allow it.
			chatUnrollButton.OnTouched += (_but) => {
				RequestToggleFullChat();
			};
			chatUnrollButton.transform.localRotation = Quaternion.Euler(0, 0, 0);

			// inputField
			chatInputField = GetChildWidget<TextField>("ChatInputField");
			chatInputField.OnDoneDelegate += OnEnteredChatMessage;
			chatInputField.gameObject.SetActive(false);
			
			chatInputFieldBG = chatRoot.FindChild("ChatInputBackground");
			chatInputFieldBG.gameObject.SetActive(false);


			// Scroll for full chat
			chatScrollZone = GetChildWidget<ScrollZone>("ChatScrollZone");
			// Putting the scroll zone on the template puts the holder's origin where bubbles are
			// spawned.
			chatScrollZone.transform.position = messageTemplate.transform.position;
			chatScrollZone.OnScrolled += OnScrollChat;
			chatScrollZone.ShouldLimitScroll = true;
			// Limits start at zero; UpdateMessageList lowers the Y minimum as bubbles are added.
			chatScrollZone.ScrollLimitsX = Vector2.zero;
			chatScrollZone.ScrollLimitsY = Vector2.zero;
			chatScrollZone.PropagateTouch = true;

			// Created only once, as a child of the scroll zone, hidden until the chat is unrolled.
			if (!fullChatHolder) {
                fullChatHolder = new GameObject("ChatFullHolder");
                fullChatHolder.transform.parent = chatScrollZone.transform;
                fullChatHolder.transform.localPosition = Vector3.zero;
                fullChatHolder.AddComponent<TaldaRio.Node>();

                fullChatHolder.SetActive(false);
                fullChatOutPosition = fullChatHolder.transform.localPosition.x;
            }


			// Start from an empty list, so lastMessageDone begins at 0.
			if (cachedMessages != null)
            {
                cachedMessages = new List<WidgetChat.LoggedChatMessage>();
            }
			cachedMessages.Clear();

			lastMessageDone = cachedMessages.Count;


			if(HideMiniChat)
			{
				chatUnrollButton.gameObject.SetActive(false);
			}

			enabled = boxTemplate != null;
		}
		else
		{
			enabled = false;
		}
		
		// Created even when the template is missing.
		queuedMessages = new FixedSizedQueue<LoggedChatMessage>(queuedMessagesSize);

		Button reportButton = GetChildButton("ReportButton");
		if (reportButton) {
			// Report button opens the rules popup.
			reportButton.OnTouched = (Button _) => {
				OpenPopup<PopupRules>(p => {
					p.Init();
				});
			};
		}
	}

	protected override void OnStart ()
	{
		ProjectSettings projectSettings = BaseSettings<ProjectSettings>.GetInstance();
		// Lobby chat is shown only if the project enables it and the game is currently in the
		// lobby.
		registerLobbyChat = projectSettings.GameSettings.HasLobbyChat && GameController.Instance.IsLobby;
		
		base.OnStart();
		if(boxTemplate != null)
		{
			// Discards anything that arrived before layout, since spawning bubbles depends on the
			// positions set below.
			cachedMessages.Clear();

			Transform avatar = messageTemplate.transform.FindChild("ChatMessageAvatar");
			LeftCornerMenu = CurrentScene.RightCornerMenu;

			// Set chat template dimensions and positions
			avatar.position = LeftCornerMenu.transform.position + Vector3.right * (LeftCornerMenu.transform.renderer.bounds.size.x + avatar.renderer.bounds.size.x * 0.5f) +  Vector3.up * (LeftCornerMenu.transform.renderer.bounds.size.y * 0.5f);
			avatarLeftPos = LeftCornerMenu.transform.position.x + LeftCornerMenu.transform.renderer.bounds.size.x + avatar.renderer.bounds.size.x * 0.5f;
			// Both x values keep a half avatar width of clearance from the menu and from the
			// button.
			avatarRightPos = chatUnrollButton.transform.position.x - chatUnrollButton.renderer.bounds.size.x - avatar.renderer.bounds.size.x * 0.5f;

			tk2dSlicedSprite messageBackgroundSprite = messageTemplate.GetComponent<Node>().GetChildWidget<tk2dSlicedSprite>("ChatMessageBackground");
			// Width fills the gap between the avatar's right edge and the button's left edge minus
			// 15, e.g. 900 - 200 - 15 = 685.
			messageBackgroundSprite.dimensions = new Vector2( chatUnrollButton.renderer.bounds.min.x - avatar.renderer.bounds.max.x - 15, 80);
			GameObject ChatRollButtonPlaceholder = GetGameObject("ChatRollButtonPlaceholder");
			if(ChatRollButtonPlaceholder)
			{
				// Moved after the widths above were measured from the button's earlier position.
				chatUnrollButton.transform.position = ChatRollButtonPlaceholder.gameObject.transform.position;
			}

			// Set chat input field dimensions and positions
			chatInputField.transform.position = Vector3.right * avatar.renderer.bounds.min.x + Vector3.up * avatar.renderer.bounds.center.y;
			// Input spans from the corner menu's right edge to the button's left edge, minus 15.
			chatInputField.GetComponent<tk2dSlicedSprite>().dimensions = new Vector2(chatUnrollButton.renderer.bounds.min.x - LeftCornerMenu.transform.renderer.bounds.max.x - 15, chatInputField.GetComponent<tk2dSlicedSprite>().dimensions.y);
			chatInputOutPosition = chatInputField.transform.localPosition.x;

			tk2dTextMesh MessageLabel = messageTemplate.GetComponent<Node>().GetChildLabel("ChatMessageLabel");
			// Leaves 50 units of the background width as padding for the wrapped text.
			MessageLabel.wordWrapWidth = (int)(messageBackgroundSprite.dimensions.x - 50);

			AddDim();

			// Template is hidden; SpawnMessage activates each copy.
			messageTemplate.SetActive(false);

			// Set sorting order
			gameObject.IncSortingOrderRecursively(CurrentScene.ChatBaseSortlingLayer + 1);
			if(chatUnrollButton != null)
			{
				rollButtonRolledSortingOrder = chatUnrollButton.GetSortingOrder();
				chatUnrollButton.gameObject.SetSortingOrder(LeftCornerMenu.MinSortingOrder - 1);
			}
		}
	}

	protected override void RegisterServerCommands()
	{
		base.RegisterServerCommands();
		Debug.Log(Time.realtimeSinceStartup + " : RegisterServerCommands Scene");
		// Routes incoming lobby messages to onMessageLobby.
		SubscribeToServerEvent("lobby.message", onMessageLobby);
	}
	
	void Update()
	{
		// Both drawing and toggling wait until rollTime has passed since the last transition.
		if(!IsUpdatingUI() && messageTemplate != null)
		{
			// Same lock onMessageLobby takes when appending.
			lock(cachedMessages)
			{
				if(lastMessageDone < cachedMessages.Count)
				{
					while(lastMessageDone < cachedMessages.Count)
					{
						// Only the last message of a batch gets a toast; with lastMessageDone 5
						// and count 8, messages 5 and 6 go only to the full list and 7 also
						// toasts.
						UpdateMessageList(lastMessageDone == cachedMessages.Count - 1);
						++lastMessageDone;
					}
				}
				else if(requestedRoll)
				{
					// Toggle runs only after every pending message has been drawn.
					requestedRoll = false;
					ToggleFullChat();
				}
			}
		}
	}

	private void AddDim()
	{
		// One-pixel texture scaled to the camera's screen extents, giving a full-screen dim layer.
		Texture2D tex = new Texture2D (1, 1);
		tex.SetPixel (0, 0, DimColor);
		tex.Apply ();

		dimBackdrop = new GameObject ();
		dimBackdrop.name = "DIM";
		
		SpriteRenderer sprite = dimBackdrop.AddComponent<SpriteRenderer> ();
		Rect rect = new Rect (0, 0, tex.width, tex.height);
		Sprite sp = Sprite.Create (tex, rect, new Vector2 (0.5f, 0.5f), 1.0f);
		
		sprite.sortingLayerName = chatInputField.renderer.sortingLayerName;
		sprite.sortingOrder = 0;
		sprite.material.mainTexture = tex;
		sprite.sprite = sp;
		var c = sprite.color;
		c.a = 0;
		// Starts invisible; ToggleFullChat fades it in and out.
		sprite.color = c;
		
		dimBackdrop.transform.parent = transform;
		
		Vector3 dimPosition = new Vector3(0, 0, -1);
		dimBackdrop.transform.position = dimPosition;
		
		tk2dCamera cam = GameObject.Find ("GameCamera").GetComponent<tk2dCamera> ();
		dimBackdrop.transform.localScale = new Vector3 (cam.ScreenExtents.width, cam.ScreenExtents.height, 1);
		
		dimBackdrop.AddComponent<Node> ();
	}

	private bool IsUpdatingUI()
	{
		// With rollTime 0.35, calls within 0.35 s of the last transition return true.
		return Time.realtimeSinceStartup - lastUITransitionTime < rollTime;
	}

	public void RequestToggleFullChat()
	{
		// Deferred to Update so the toggle never overlaps a running transition.
		requestedRoll  = true;
	}

	/// <summary>
	/// Lets other code place the roll button at a chosen order; ResetRollButtonSortingOrder
	/// restores the value saved in OnStart.
	/// </summary>
	public void SetRollButtonSortingOrder(int soringOrder)
	{
		if(chatUnrollButton != null)
		{
			chatUnrollButton.gameObject.SetSortingOrder(soringOrder);
		}
	}
	
	public void ResetRollButtonSortingOrder()
	{
		if(chatUnrollButton != null)
		{
			chatUnrollButton.gameObject.SetSortingOrder(rollButtonRolledSortingOrder);
		}
	}
	
	private void ToggleFullChat()
	{
		// Starts the lockout that IsUpdatingUI checks.
		lastUITransitionTime = Time.realtimeSinceStartup;
		
		if(IsChatUnrolled)
		{
			IsChatUnrolled = false;

			chatUnrollButton.RunAction(
				new NodeActionRotateTo(rollTime, 0) , null);
			
			// An idle, hidden toast is brought back: it slides up 200 units, waits its lifetime,
			// then leaves.
			if(CurrentMessageBox && !CurrentMessageBox.GetComponent<Node>().HasRunningActions())
			{
				// Get message out 
				CurrentMessageBox.gameObject.SetActive(true);
				Vector3 tmp = CurrentMessageBox.transform.localPosition;
				tmp.y = currentMessageBoxOutPosition - 200;
				CurrentMessageBox.transform.localPosition = tmp;
				Node newRolledMessageBox = CurrentMessageBox.GetComponent<Node>();
				newRolledMessageBox.RunAction(
					new NodeActionSequence(
						// show rolled message
						new NodeActionMoveTo(rollTime, newRolledMessageBox.transform.localPosition + 200 * Vector3.up),
						new NodeActionDelay(LastChatMessageLifeTime).OnFinish(delegate (NodeAction a) {
							// Acts only if no newer toast has replaced this one in the meantime.
							if(CurrentMessageBox == newRolledMessageBox.gameObject)
							{
								CurrentMessageBox = null;
								newRolledMessageBox.GetComponent<Node>().RunAction(
									new NodeActionSequence(
										new NodeActionMoveTo(rollTime, newRolledMessageBox.transform.localPosition + 2000 * Vector2.right ),
										new NodeActionInvoke( () => { Destroy(newRolledMessageBox.gameObject); } )
										), null);
							}
						}
				)),
					null);
			}
			
			Node.openWidgetContainers.Remove(container);
			
			// Fades out in a fifth of rollTime, faster than the half-rollTime fade in.
			dimBackdrop.GetComponent<Node>().RunAction(
				new NodeActionFadeOut(rollTime * 0.2f), null);
			
			if(chatInputField)
			{
				chatInputField.gameObject.SetActive(true);

				var pos = chatInputField.transform.localPosition;
				pos.x = chatInputOutPosition;
				chatInputField.transform.localPosition = pos;
				
				chatInputField.GetComponent<Node>().RunAction(
					new NodeActionSequence(
						new NodeActionMoveTo(rollTime, chatInputField.transform.localPosition + 2000 * Vector3.right),
						new NodeActionInvoke( () => { chatInputField.gameObject.SetActive(false); chatInputFieldBG.gameObject.SetActive(false); chatInputField.transform.localPosition -= 2000 * Vector3.right; })
					), null);
			}
			
			if(fullChatHolder)
			{
				fullChatHolder.SetActive(true);
				
				var pos = fullChatHolder.transform.localPosition;
				pos.x = fullChatOutPosition;
				fullChatHolder.transform.localPosition = pos;

				fullChatHolder.GetComponent<Node>().RunAction(
					new NodeActionSequence(
						new NodeActionMoveTo(rollTime, fullChatHolder.transform.localPosition + 2000 * Vector3.right),
						new NodeActionInvoke( () => { fullChatHolder.gameObject.SetActive(false); fullChatHolder.transform.localPosition -= 2000 * Vector3.right; })
					), null);
			}
			
		}
		else
		{
			ResetRollButtonSortingOrder();

			IsChatUnrolled = true;
			// Opening the full chat counts every message as read.
			UnreadMessages = 0;

			chatUnrollButton.RunAction(
				new NodeActionRotateTo(rollTime, 180) , null);

			if(CurrentMessageBox && !CurrentMessageBox.GetComponent<Node>().HasRunningActions())
			{
				// Get rolled message box out
				GameObject unrollMsgBox = CurrentMessageBox;
				Vector3 tmp = unrollMsgBox.transform.localPosition;
				tmp.y = currentMessageBoxOutPosition;
				unrollMsgBox.transform.localPosition = tmp;
				
				unrollMsgBox.GetComponent<Node>().RunAction(
					new NodeActionSequence(
						new NodeActionMoveTo(rollTime, unrollMsgBox.transform.localPosition + 200 * Vector3.down),
						new NodeActionInvoke( () => { unrollMsgBox.gameObject.SetActive(false); })
					), null);
			}
			
			Node.openWidgetContainers.Add(container);
			
			dimBackdrop.GetComponent<Node>().RunAction(
				new NodeActionFadeIn(rollTime * 0.5f), null);
			
			if(chatInputField)
			{
				chatInputField.gameObject.SetActive(true);

				var pos = chatInputField.transform.localPosition;
				// Starts 2000 left of rest and slides back in over rollTime.
				pos.x = chatInputOutPosition - 2000;
				chatInputField.transform.localPosition = pos;
				
				chatInputField.GetComponent<Node>().RunAction(
					new NodeActionMoveTo(rollTime, chatInputField.transform.localPosition + 2000 * Vector3.right),
					null);
				chatInputFieldBG.gameObject.SetActive(true);
			}
			
			if(fullChatHolder)
			{
				fullChatHolder.SetActive(true);
				
				var pos = fullChatHolder.transform.localPosition;
				pos.x = fullChatOutPosition - 2000;
				fullChatHolder.transform.localPosition = pos;

				fullChatHolder.GetComponent<Node>().RunAction(
					new NodeActionMoveTo(rollTime, fullChatHolder.transform.localPosition + 2000 * Vector3.right),
					null);
			}
		}
	
		if (HideMiniChat) {
			chatUnrollButton.gameObject.SetActive(IsChatUnrolled);
		}

		// Notifications and listeners are refreshed after each toggle.
		CurrentScene.UpdateNotifications();
		if (OnMessagesUpdated != null) {
			OnMessagesUpdated (this);
		}
	}

	private void UpdateMessageList(bool animate)
	{
		if(messageTemplate == null)
		{
			return;
		}
		// Extends the Update lockout so the next message waits for this animation.
		lastUITransitionTime = Time.realtimeSinceStartup;

		LoggedChatMessage lastMessage = cachedMessages[lastMessageDone];
		// The fixed-size queue keeps only the most recent queuedMessagesSize entries.
		queuedMessages.Enqueue(lastMessage);

		if(cachedMessages.Count > maxNumberCachedMessages)
		{
			cachedMessages.RemoveAt(0);
			// RemoveAt(0) shifts every index down, so the cursor moves with it.
			--lastMessageDone;
			
			// Delete incoherent msg
			string maxMsgName = "zzz";
			GameObject minMsgObj = null;
			foreach(Transform msgBox in fullChatHolder.transform)
			{
				if(String.Compare(msgBox.name, maxMsgName) < 0)
				{
					maxMsgName = msgBox.name;
					minMsgObj = msgBox.gameObject;
				}
			}
			if(minMsgObj)
			{
				Destroy(minMsgObj);
			}
		}

		{
			// Update full-chat content
			Node oldMessageNode = SpawnMessage(lastMessage).GetComponent<Node>();
			
			// Height a new bubble takes in the list: background height plus 15, e.g. 80 + 15 = 95.
			float oldMessageH = oldMessageNode.GetChildWidget<tk2dSlicedSprite>("ChatMessageBackground").dimensions.y + 15;

			foreach(Transform msgBox in fullChatHolder.transform)
			{
				// Each existing bubble moves up by that height; the scroll minimum is lowered so
				// the topmost bubble stays reachable.
				msgBox.localPosition += Vector3.up * oldMessageH;
				float h = msgBox.GetComponent<Node>().GetChildWidget<tk2dSlicedSprite>("ChatMessageBackground").dimensions.y;
				chatScrollZone.ScrollLimitsY.x = Mathf.Min(chatScrollZone.ScrollLimitsY.x, -msgBox.localPosition.y + h + 30);
			}
			oldMessageNode.transform.parent = fullChatHolder.transform;
			// New bubble sits at (H + 15) above the holder origin, e.g. 110 for H 95; it is added
			// after the loop so it is not shifted.
			oldMessageNode.transform.localPosition = (oldMessageH + 15) * Vector3.up;
			oldMessageNode.name = "ChatMsg" + fullChatHolder.transform.childCount.ToString("000");

			if(IsChatUnrolled && chatScrollZone.ScrollPosition.y == 0)
			{
				// At the bottom of an open chat, the holder drops by H and animates back up so new
				// bubbles glide in.
				fullChatHolder.transform.localPosition -= oldMessageH * Vector3.up;
				fullChatHolder.GetComponent<Node>().RunAction(
					new NodeActionMoveTo(rollTime, fullChatHolder.transform.localPosition + oldMessageH * Vector3.up),
					null);
			}
			else if(chatScrollZone.ScrollPosition.y != 0)
			{
				// When scrolled away from zero, the scroll zone is displaced by -H instead.
				chatScrollZone.ForceDisplacemet(new Vector2(0, -oldMessageH));
			}
			
			if(animate)
			{
				// Present a toast notification message
				Node newRolledMessageBox = SpawnMessage(lastMessage, true).GetComponent<Node>();
				newRolledMessageBox.name = "LastChatMsg";
				
				if(IsChatUnrolled)
				{
					newRolledMessageBox.gameObject.SetActive(false);
					// While unrolled, no toast is shown and the previous one is destroyed.
					Destroy(CurrentMessageBox);
				}
				else
				{
					// Counts as unread only while the chat is rolled.
					++UnreadMessages;

					if(CurrentMessageBox)
					{
						GameObject oldBox = CurrentMessageBox;
						// Previous toast slides 2000 right and is destroyed.
						oldBox.GetComponent<Node>().RunAction(
							new NodeActionSequence(
								new NodeActionMoveTo(rollTime, oldBox.transform.localPosition + 2000 * Vector2.right ),
								new NodeActionInvoke( () => { Destroy(oldBox); } )
								), null);
					}
					
					if(!newRolledMessageBox.HasRunningActions())
					{
						Vector3 tmp = newRolledMessageBox.transform.localPosition;
						tmp.y = currentMessageBoxOutPosition - 200;
						newRolledMessageBox.transform.localPosition = tmp;

						newRolledMessageBox.RunAction(
							new NodeActionSequence(
								// show rolled message
								new NodeActionMoveTo(rollTime, newRolledMessageBox.transform.localPosition + 200 * Vector3.up),
								new NodeActionDelay(LastChatMessageLifeTime).OnFinish(delegate (NodeAction a) {
									// Same check as in ToggleFullChat: only the still-current
									// toast is removed.
									if(CurrentMessageBox == newRolledMessageBox.gameObject)
									{
										CurrentMessageBox = null;
										newRolledMessageBox.GetComponent<Node>().RunAction(
											new NodeActionSequence(
												new NodeActionMoveTo(rollTime, newRolledMessageBox.transform.localPosition + 2000 * Vector2.right ),
												new NodeActionInvoke( () => { Destroy(newRolledMessageBox.gameObject); } )
												), null);
									}
							}
						)),
						null);
					}
				}
				
				// Becomes current even when hidden, so rolling back can show it.
				CurrentMessageBox = newRolledMessageBox.gameObject;
				
				if(HideMiniChat)
				{
					Destroy(CurrentMessageBox);
				}

				CurrentScene.UpdateNotifications();

				if (OnMessagesUpdated != null) {
					OnMessagesUpdated (this);
				}
			}
		}
	}
	
	private void OnEnteredChatMessage(TextField field)
	{
		String chatMsg = field.GetText();
		if(!string.IsNullOrEmpty(chatMsg))
		{
			GameController gameController = GameController.GetInstance();
			// Text is only sent; it reaches the list only if it arrives back through
			// onMessageLobby.
			gameController.Client.SendChatMessage(chatMsg, 0);
			field.Clear();
		}
	}

	/// <summary>
	/// Checks if a message is valid by various criterias
	/// 
	/// Fires the event OnCheckValidMessage.
	/// </summary>
	/// <returns><c>true</c> message is valid, <c>false</c> if it shold be blocked. Right now it is "swearing-word block".</returns>
	/// <param name="msg">the message to check and display. Contains also the senders name.</param>
	protected bool IsChatMessageValid(LoggedChatMessage msg)
	{
		if(OnCheckValidMessage != null)
		{
			// Each handler is called separately because invoking a multicast delegate returns only
			// the last handler's result; the first false rejects the message, and no subscribers
			// means valid.
			foreach(Delegate d in OnCheckValidMessage.GetInvocationList())
			{
				OnCheckValidMessageDelegate handler = d as OnCheckValidMessageDelegate;
				if(handler != null)
				{
					if(!handler(msg, ChatLocale))
					{
						return false;
					}
				}
			}
		}

		return true;
	}
		
	protected void onMessageLobby(ServerCommand command)
	{
		if(messageTemplate != null)
		{
			// Layout read: "d" array holds text at 0, locale at 1, sender array at 4 (name at 1,
			// id at 6) and extra arguments at 5; "z" is the location.
			SFSObject data = command.SmartFoxEvent.Params["params"] as SFSObject;
			ISFSArray msgParams = data.GetArray("d");
			ISFSArray senderparams = msgParams.GetArray(4);
			bool isLobbyLocation = data.GetString("z", "LOBBY") == "LOBBY";
			
			// Drops messages without sender data, and lobby messages when lobby chat is not
			// enabled here.
			if(senderparams == null || (isLobbyLocation && !registerLobbyChat))
			{
				return;
			}

			LoggedChatMessage newMsg = new LoggedChatMessage() 
			{
				Message = msgParams.GetString(0,string.Empty).Trim(), 
				SenderName = senderparams.GetString(1,string.Empty),
				SenderID = senderparams.GetLong(6, 0),
				Locale = msgParams.GetUtfString(1),
				IsLobbyMessage = isLobbyLocation,

				TextColor = Color.black
			};

			if(IsChatMessageValid(newMsg))
			{
				// Found some color?
				ISFSArray args = msgParams.GetArray(5);
				if(args != null)
				{
					foreach(ISFSObject kv in args)
					{
						if(kv.GetUtfString("de") == "lobby.chat.color")
						{
							string  colorS = kv.GetUtfString("str");
							// The last six characters are read as RRGGBB hex, e.g. "#FF8000" gives
							// r 1, g 128/255 ≈ 0.502, b 0.
							newMsg.TextColor.r  = int.Parse(colorS.Substring(colorS.Length - 6, 2), NumberStyles.HexNumber) / 255.0f;
							newMsg.TextColor.g  = int.Parse(colorS.Substring(colorS.Length - 4, 2), NumberStyles.HexNumber) / 255.0f;
							newMsg.TextColor.b  = int.Parse(colorS.Substring(colorS.Length - 2, 2), NumberStyles.HexNumber) / 255.0f;
							Debug.Log(":chat: color found! = " + kv.GetUtfString("str"));
							break;
						}
					}
				}

				// Only appended here; Update draws it later under the same lock.
				lock(cachedMessages)
				{
					cachedMessages.Add(newMsg);
				}
			}
		}
	}

	private GameObject SpawnMessage(LoggedChatMessage msg, bool notification = false)
	{
		Node newMessage = (Instantiate(messageTemplate) as GameObject).GetComponent<Node>();
		// Toasts are ordered four below the corner menu, list bubbles just above the chat base
		// layer; background and labels then add 1 and 2.
		int sortingLayer = (notification ? LeftCornerMenu.MinSortingOrder - 4 :  (CurrentScene.ChatBaseSortlingLayer + 1));

		newMessage.transform.position = messageTemplate.transform.position;
		// Shares the template's parent; UpdateMessageList reparents list bubbles into the holder.
		newMessage.transform.parent = messageTemplate.transform.parent;
		newMessage.gameObject.SetActive(true);

		bool isOwnMessage = gameClient.GetPlayerTalsavikId() == msg.SenderID;
		newMessage.GetChildWidget<tk2dSlicedSprite>("ChatMessageBackground").color = isOwnMessage ? ownBoxColor : otherBoxColor;

		Transform avatarT = newMessage.transform.FindChild("ChatMessageAvatar");
		Vector3 avatarPos = avatarT.position;

		Avatar avatar = newMessage.GetChildAvatar("ChatMessageAvatar");
		avatar.gameObject.SetSortingOrder(sortingLayer+2);

		avatar.InitImage(msg.SenderID, 0.56f, 0.56f, 0, new Vector3(avatar.renderer.bounds.size.x * 0.05f, avatar.renderer.bounds.size.y * 0.055f, 0), "UI", avatar.renderer.sortingOrder-1);

		avatarPos.x = isOwnMessage ? avatarRightPos : avatarLeftPos;
		avatarT.position = avatarPos;
		
		tk2dTextMesh namelabel = newMessage.GetChildLabel("ChatUsernameLabel");
		namelabel.gameObject.SetSortingOrder(sortingLayer+2);
		namelabel.text = msg.SenderName + ": ";
		namelabel.color = msg.TextColor;
		namelabel.anchor = isOwnMessage ? TextAnchor.UpperRight : TextAnchor.UpperLeft;
		
		tk2dTextMesh mesglabel = newMessage.GetChildLabel("ChatMessageLabel");
		Bounds mesglabelBounds = mesglabelBounds = mesglabel.GetEstimatedMeshBoundsForString(msg.Message);
		float maxMesgboxWidth = chatUnrollButton.renderer.bounds.min.x - LeftCornerMenu.GetBounds().max.x - avatarT.GetBounds().size.x - 50;
		mesglabel.gameObject.SetSortingOrder(sortingLayer+2);
		if(notification && mesglabelBounds.size.x > maxMesgboxWidth)
		{
			Bounds notificationSizer = mesglabel.GetEstimatedMeshBoundsForString("0");
			// Uses the width of "0" as an average character width, e.g. width 600, limit 400, "0"
			// 20: cut 10, keep 30 - 10 = 20 characters plus "...".
			int notificationCutLength = (int)((mesglabelBounds.size.x - maxMesgboxWidth) / notificationSizer.size.x);
			int newLenght = Mathf.FloorToInt(mesglabelBounds.size.x / notificationSizer.size.x) - notificationCutLength;
			// Never keeps the last character, so shortened text always differs from the original
			// before "..." is added.
			mesglabel.text = msg.Message.Substring(0, Mathf.Min(msg.Message.Length - 1, newLenght)) + "...";
		}
		else
		{
			mesglabel.text = msg.Message;
		}
		mesglabel.color = msg.TextColor;
		mesglabel.anchor = isOwnMessage ? TextAnchor.UpperRight : TextAnchor.UpperLeft;
		
		tk2dSlicedSprite background = newMessage.GetChildWidget<tk2dSlicedSprite>("ChatMessageBackground");
		background.gameObject.SetSortingOrder(sortingLayer+1);
		// Width is the wider label plus 50; height is both label heights plus 20.
		background.dimensions = new Vector2(Mathf.Max(mesglabel.GetEstimatedMeshBoundsForString(mesglabel.text).size.x, namelabel.GetEstimatedMeshBoundsForString(namelabel.text).size.x) + 50,
		                                    mesglabel.GetEstimatedMeshBoundsForString(mesglabel.text).size.y + namelabel.GetEstimatedMeshBoundsForString(namelabel.text).size.y + 20);

		Vector3 tmpScale = background.transform.localScale;
		// Negative x scale mirrors own bubbles, and the same sign steers the offsets below to the
		// avatar's left.
		tmpScale.x = isOwnMessage ? -1 : 1;
		background.transform.localScale = tmpScale;

		Vector3 backgroundPos =	background.transform.position;
		// Background starts half an avatar plus 10 from the avatar's centre, labels 30 and 33
		// further along.
		backgroundPos.x = avatarPos.x + tmpScale.x * ((avatarT.renderer.bounds.size.x/2) + 10);
		background.transform.position = backgroundPos;

		Vector3 namelabelPos = namelabel.transform.position;
		namelabelPos.x = backgroundPos.x + 30 * tmpScale.x;
		namelabel.transform.position = namelabelPos;
		
		Vector3 mesglabelPos = mesglabel.transform.position;
		mesglabelPos.x = backgroundPos.x + 33 * tmpScale.x;
		mesglabel.transform.position = mesglabelPos;

		return newMessage.gameObject;
	}

	private void OnScrollChat(ScrollZone scroll)
	{
		if(fullChatHolder)
		{
			var pos = fullChatHolder.transform.localPosition;
			// Holder's local y follows the scroll position directly.
			pos.y = scroll.ScrollPosition.y;
			fullChatHolder.transform.localPosition = pos;
		}
	}
}
