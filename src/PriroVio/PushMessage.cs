/*
 * Wraps one push-notification payload, read from a Hashtable or JSON through the base class.
 * SerializePayload copies fields into typed properties and picks a PushAction subclass from the
 * "action" code. Messages of type Message are queued in the PushController's pending list through
 * ProcessMessage. Other types can first show a view popup, and the action runs once the player
 * accepts it. Execute checks state, expiry and scene location before running the action. It then
 * may send a server callback and consume the message, which removes it from the inbox and sets a
 * flag so later Execute calls fail.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using TaldaRio;
using TaldaRio.Extensions;

namespace PriroVio
{
	public class PushMessage : PSPayLoad, InboxController.IInboxMessageData
	{
		public enum PushActionResult
		{
			Success = 0,
			Error,
			Pending,
		}

		public enum PushActionType
		{
			/// <summary>
			/// Marks a missing or rejected action code. IsValid rejects it, and Execute returns
			/// Error for it.
			/// </summary>
			UnknownAction = 255,
			Message = 0,
			OpenPopup = 1,
			BuyItem = 2,
			PlayNow = 3,
			ServerAction = 4,
			Openlink = 5,
			OpenAppStore = 6,
			Store = 7,
			/// <summary>
			/// Gift has no case in the SerializePayload switch, so it reaches default and action
			/// stays null.
			/// </summary>
			Gift = 8
		}

		/*=========================================================================*/
		// Public Variables
		/*=========================================================================*/

		// flags
		public const int FLAGS_WITH_VIBRATION	= 0x1;
		public const int FLAGS_WITH_SOUND		= 0x2;
		public const int FLAGS_WITH_LIGHTS		= 0x4;
		/// <summary>
		/// Equals 7, with all three bits set. It is used when the payload has no "flags" entry.
		/// </summary>
		public const int DEFAULT_FLAGS			= FLAGS_WITH_VIBRATION | FLAGS_WITH_SOUND | FLAGS_WITH_LIGHTS;

		/*=========================================================================*/
		// Constructor
		/*=========================================================================*/
		public PushMessage(Hashtable hash) : base(hash) {}
		public PushMessage(string json) : base(json) {}

		/*=========================================================================*/
		// Public properties
		/*=========================================================================*/
		public int				ID					{ get; private set; } // DB id of the push message
		public string			UUID				{ get; private set; } // Device identifier
		public string			IDPush				{ get; private set; } // DB id of the push message
		public long				IDUser				{ get; private set; } // User id

		public string			Promo				{ get; private set; } // Promotional code
		public string			From				{ get; private set; } // Sender
		public string			Message				{ get; private set; }
		public string			Title				{ get; private set; }
		public string			Ticker				{ get; private set; }
		public long				Expire				{ get; private set; }

		public bool				ShouldCallBack		{ get; private set; } // Should callback to the server once clicked
		public bool				IsStartupMessage	{ get; private set; }
		public bool				IsViewOnProcess		{ get; private set; }

		public int				Flags				{ get; private set; }
		public PushActionType	ActionType			{ get; private set; }
		public int				Location			{ get; private set; }

		public Hashtable		Data				{ get; private set; }

		/*=========================================================================*/
		// Private properties
		/*=========================================================================*/
		PushAction action;
		InboxController.InboxMessage ownerMessage;

		// for partially consumed messages
		bool partiallyConsumed;
		/// <summary>
		/// Set only by Consume. After that, Execute returns Error with a warning.
		/// </summary>
		bool consumed;

		/*=========================================================================*/
		// Protected methods
		/*=========================================================================*/
		protected override void SerializePayload()
		{
			base.SerializePayload();

			ID					= GetInt("id", -1);
			UUID				= GetString("uuid", string.Empty);
			IDPush				= GetString("idPush", string.Empty);
			IDUser				= GetLong("idUser", 0);
			Promo				= GetString("psPromo");
			From				= GetString("from");
			Message				= GetString("body");
			Title				= GetString("title");
			Ticker				= GetString("ticker");
			ShouldCallBack		= GetBool("cb");
			// The payload carries a relative lifetime in milliseconds. For example, expire 60000
			// read at time T becomes T+60000. Zero or less means the message never expires.
			Expire				= GetLong("expire");
			
			// convert to absolute time
			if (Expire > 0)
				Expire += TimeUtils.CurrentTimeMillis();

			IsStartupMessage		= GetBool("startup");
			Flags					= GetInt("flags", DEFAULT_FLAGS);
			Location				= GetInt("location", -1);
			Data					= GetHash("data", null);

			// After this Data is never null, so GetMessage, GetTitle and the toast checks can read
			// it directly.
			if (Data == null)
				Data = new Hashtable();

			// action
			try
			{
				// Casting an int to an enum does not check range in C#. An unlisted code such as
				// 42 therefore lands in default with action left null.
				ActionType			= (PushActionType)GetInt("action", (int)PushActionType.UnknownAction);
				switch (ActionType)
				{
				case PushActionType.Message:
					{
						action = new PushActionMessage(this);
					}
					break;
				case PushActionType.OpenPopup:
					{
						action = new PushActionOpenPopup(this);
					}
					break;
				case PushActionType.BuyItem:
					{
						action = new PushActionBuyItem(this);
					}
					break;
				case PushActionType.PlayNow:
					{
						action = new PushActionPlayNow(this);
					}
					break;
				case PushActionType.ServerAction:
					{
						action = new PushActionServerAction(this);
					}
					break;
				case PushActionType.Openlink:
					{
						action = new PushActionOpenLink(this);
					}
					break;
				case PushActionType.OpenAppStore:
					{
						action = new PushActionOpenAppStore(this);
					}
					break;
				case PushActionType.Store:
					{
						action = new PushActionStore(this);
					}
					break;
				default:
					// Reached by UnknownAction, Gift and any unlisted code, all leaving action
					// null.
					Debug.LogWarning(string.Format("No action implementation for type {0}", ActionType));
					break;
				}
			}
			catch(InvalidCastException ex)
			{
				Debug.LogWarning(string.Format("Invalid action type, using unknown. Message will get rejected. Error {0}", ex));
				ActionType		= PushActionType.UnknownAction;
			}

			// True only for startup messages whose type is not Message, unless the payload sets
			// "autoview" to false. For example, a startup OpenPopup with no autoview entry gives
			// true, while a startup Message always gives false.
			IsViewOnProcess		= IsStartupMessage && (ActionType != PushActionType.Message) && GetBool("autoview", true);
		}

		/*=========================================================================*/
		/* Public methods */
		/*=========================================================================*/

		public bool IsCorrectLocation()
		{
			int currentScene = (int)GameController.Instance.CurrentScene.GetSceneType();
			// Location is a bitmask of scene types. Location 6 (binary 110) with scene type 2
			// gives 6&2=2, a match, while scene type 1 gives 0, no match. The default of -1 has
			// every bit set, so it matches any scene.
			return (Location & currentScene) == currentScene;
		}

		public bool Expired()
		{
			return Expire > 0 && TimeUtils.CurrentTimeMillis() > Expire;
		}
		
		public PushActionResult Execute()
		{
			// The checks run in order: consumed, then expired, then location, then action.
			if (ActionType != PushActionType.UnknownAction)
			{
				if (consumed)
				{
					Debug.LogWarning("Push message already consumed!");
					return PushActionResult.Error;
				}

				if (Expired())
				{
					Debug.LogWarning("Push message expired!");
					return PushActionResult.Error;
				}

				if (!IsCorrectLocation())
				{
					// A wrong scene yields Pending for startup messages or on the login scene, and
					// Error otherwise. Neither consumes the message.
					return IsStartupMessage || GameController.Instance.CurrentScene.IsLogin ? PushActionResult.Pending : PushActionResult.Error;
				}

				if (action != null)
				{
					if (IsViewOnProcess)
					{
						// The action runs once the player accepts the view popup (OnViewPopupResult).
						return ViewMessage() ? PushActionResult.Success : PushActionResult.Error;
					}
					else
					{
						// A partially consumed message does not run its action again.
						PushActionResult result = partiallyConsumed ? PushActionResult.Success : action.Execute();
						if (result == PushActionResult.Success)
						{
							if (IsAutoCallback())
								ExecuteCallback();

							// A Pending result from the action skips both the callback and
							// consumption.
							if (ConsumeOnProcess())
								Consume();
						}
						else if (result == PushActionResult.Error && ConsumeOnProcess())
						{
							Consume();
						}

						return result;
					}
				}
			}

			// Reached for UnknownAction or when no action object was created.
			Debug.LogWarning(string.Format("Can not execute push action of type {0}, missing implementation", ActionType));

			return PushActionResult.Error;
		}

		/*=========================================================================*/
		/* Send callback to the server. */
		public void ExecuteCallback()
		{
			Dictionary<string, string> data = new Dictionary<string, string>();
			data.Add("uuid", UUID);
			// For example, "PUSHMESSAGE:123" is sent as "123". The user id is added only when the
			// client has a nonzero IdUser.
			data.Add("idPush", GetId().Replace("PUSHMESSAGE:", string.Empty)); // remove the prefix
			if (GameClient.Instance.IdUser != 0)
				data.Add("idUser", GameClient.Instance.IdUser.ToString());
			data.Add("environment", GameController.Instance.Platform);

			string url = string.Format("{0}/api/mailing/pushNotification/callback", GameController.Instance.GameHost);

			const float timeout = 30;

			// call
			HTTPClient.Instance.Get(url, data, null, null, timeout);
		}

		private bool IsAutoCallback() {
			// Only called from Execute after action was checked for null. Partial consumption
			// makes ShouldCallBack the only condition.
			return ShouldCallBack && (partiallyConsumed || action.IsAutoCallback());
		}

		private bool ConsumeOnProcess() {
			return partiallyConsumed || action.ConsumeOnProcess();
		}

		/*=========================================================================*/
		/**
		 * Consumes the message. The message does not need to exist in the queue anymore.
		 */
		public void Consume()
		{
			PSPluginController pspc = PersistentSingleton<PSPluginController, ShowInHierarchy>.Instance;
			// The message is removed by IDPush and then flagged as consumed.
			pspc.InboxController.RemoveMessage(GetId());

			consumed = true;
		}

		#region InboxMessage

		public void Init(InboxController.InboxMessage message) {
			ownerMessage = message;
		}
		
		public string GetMessage() {
			// A non-empty "msg" in Data takes the place of the body. The text is then decoded at
			// byte level first and HTML entities second. GetTitle below follows the same steps
			// with "title".
			string message = Data.GetString("msg", string.Empty);
			if(string.IsNullOrEmpty(message)) {
				message = Message;
			}
			return UnicodeUtils.FromHtmlEncodeToString(UnicodeUtils.FromUnicodeToStringByteLevel(message));
		}
		
		public string GetTitle() {
			string title = Data.GetString("title", string.Empty);
			if(string.IsNullOrEmpty(title)) {
				title = Title;
			}
			return UnicodeUtils.FromHtmlEncodeToString(UnicodeUtils.FromUnicodeToStringByteLevel(title));
		}
		
		public bool CanBeProcessed()
		{
			// The conditions short-circuit in order, so action is checked for null before
			// action.CanBeProcessed runs.
			return PersistentSingleton<PSPluginController, ShowInHierarchy>.Instance.PushController.CanProcessMessages()
				&& IsCorrectLocation()
				&& action != null && action.CanBeProcessed()
				&& SceneCanProcess();
		}

		private bool SceneCanProcess()
		{
			GameScene scene = GameController.Instance.CurrentScene as GameScene;
			if(scene != null)
			{
				if (scene.ManualAbsentActive || scene.IsWaitingForUsers)
					return false;
			}

			if (GameController.Instance.CurrentScene != null && GameController.Instance.CurrentScene.IsLoadingPopupOpen)
				return false;

			// Startup messages pass IsValid whatever their user id, so the user match is enforced
			// here instead.
			if (IsStartupMessage && !IsValidUser()) {
				return false;
			}

			return true;
		}

		public bool IsValidUser()
		{
			// IDUser defaults to 0, so a payload without "idUser" matches only a client whose
			// IdUser is also 0.
			return GameClient.Instance.IdUser == IDUser;
		}

		public bool IsValid() {
			// only unknown action rejected as info must have id for ordering etc.
			if (ActionType == PushActionType.UnknownAction)
			{
				Debug.Log("Invalid Push Message: no action");
				return false;
			}

			if (action != null && !action.IsValid())
			{
				Debug.Log("Invalid Push Message: invalid action");
				return false;
			}

			if (!IsValidUser() && !IsStartupMessage) // always process StartUp messages (a user check is included in CanBeProcessed())
			{
				Debug.Log(string.Format("Invalid Push Message: wrong user id {0} while {1} was expected.", IDUser, GameClient.Instance.IdUser));
				return false;
			}

			return true;
		}
		
		public bool IsPersistent() {
			// Only toast messages of type Message are non-persistent.
			return !(ActionType == PushActionType.Message && Data.GetBool("toast", false));
		}
		
		/**
		 * Messages of type Message and toast should go directly to inbox.
		 * return true if processed immediately
		 */
		public bool ProcessOnNotifation() {
			// Uses the same test as IsPersistent. Toast Messages return false here because
			// OnNotify handles them. Non-toast Messages are marked partially consumed, so a later
			// Execute consumes them without running the action.
			bool processed = !(ActionType == PushActionType.Message && Data.GetBool("toast", false));
			if (processed && ActionType == PushActionType.Message)
			{
				partiallyConsumed = true;
			}

			return processed;
		}
		
		public InboxController.MessageType GetMessageType() {
			return InboxController.MessageType.Push;
		}
		
		public string GetId() {
			return IDPush;
		}
		
		public void OnNotify() {
			// A toast Message is queued at once and marked partially consumed.
			if (ActionType == PushActionType.Message && Data.GetBool("toast", false))
			{
				partiallyConsumed = true;
				ProcessMessage();
			}
		}
		
		public void OnDelete() {}
		
		public bool CanBeDeleted() {
			return true;
		}
		
		public bool ViewMessage() {
			// The error is shown and the message consumed only when a scene exists. The method
			// returns false in both cases.
			if (Expired()) {
				Scene scene = GameController.Instance.CurrentScene;
				if (scene != null) {
					scene.ShowErrorMessage("PushController.Expired", PopupError.FeedbackType.Error);
					Consume();
				}
				return false;
			}

			if (ActionType == PushActionType.Message)
			{
				ProcessMessage();
			}
			else
			{
				// The popup uses the raw Message and Title properties, not the Data overrides that
				// GetMessage and GetTitle apply.
				GameController.Instance.CurrentScene.OpenPopup<PopupSystem>(p => p.Init(Message, PopupSystem.CustomType.SimpleMessage, Title, false, OnViewPopupResult, true));
			}
			
			return true;
		}
		
		public bool ProcessMessage() {
			if (Expired()) {
				Scene scene = GameController.Instance.CurrentScene;
				if(scene != null) {
					scene.ShowErrorMessage("PushController.Expired", PopupError.FeedbackType.Error);
				}
				
				return false;
			}

			// This only queues the message in the PushController; the action itself does not run
			// here.
			PersistentSingleton<PSPluginController, ShowInHierarchy>.Instance.PushController.AddPendingPushMessage(this);
			return true;
		}

		#endregion
		
		public bool ShouldSerializeToDisk() {
			return true;
		}
		
		public Hashtable ToHash() {
			return this.rawData;
		}

		void InitViewPopup(PopupSystem p) 
		{
			p.Init(Message, PopupSystem.CustomType.SimpleMessage, Title, false, OnViewPopupResult, true);
		}

		void OnViewPopupResult(bool accepted, bool remember) 
		{
			if (accepted) 
			{
				// Clearing the flag first means a later Execute runs the action instead of calling
				// ViewMessage and showing the popup again. Declining leaves the message unchanged.
				IsViewOnProcess = false;
				ProcessMessage();
			}
		}
	}
}
