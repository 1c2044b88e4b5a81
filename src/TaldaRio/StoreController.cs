/*
 * Runs in-app purchases through Unibill or Fortumo and keeps each Unibill receipt until the game
 * server confirms it. After the first login, billing is set up, then the receipts saved on disk
 * are checked with the server one at a time. A new Unibill purchase is added to the pending list
 * and written to disk before it is sent for validation, and it is removed only when the server
 * answers with "consume". Each purchase, whatever its outcome, ends in OnPurchaseFinished, which
 * closes the loading popup, shows the result or a retry dialog, and calls the subscribed purchase
 * callbacks.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using XUPorterJSON;
using TaldaRio.Extensions;

namespace TaldaRio
{
	
public class StoreController : PersistentSingleton<StoreController, HideInHierarchy>
{
	/// <summary>
	/// One store receipt, kept Base64-encoded in Receipt, with the item id, a UUID used as its
	/// identity, the owning player id, a purchase date in Unix milliseconds and a count of failed
	/// verification attempts.
	/// </summary>
	public class PaymentReceipt
	{
		/// <summary>
		/// When encoded is false the raw receipt text is Base64-encoded here, so Receipt always
		/// holds encoded text. An empty uuid gets a new Guid. A purchaseDate of 0 or less becomes
		/// today's midnight in milliseconds. A null lastError becomes an empty string.
		/// </summary>
		public PaymentReceipt(string receipt, string id, string uuid, long userId, long purchaseDate, int verifyAttempts, string lastError, bool encoded)
		{
			this.Receipt = !encoded ? EncodeReceipt(receipt) : receipt;
			this.Id = id;
			this.UUID = !string.IsNullOrEmpty(uuid) ? uuid : Guid.NewGuid().ToString();
			this.UserId = userId;
			this.PurchaseDate = purchaseDate > 0L ? purchaseDate : TimeUtils.GetUnixTimestampMilliseconds(DateTime.Today);
			this.VerifyAttempts = verifyAttempts;
			this.LastError = !string.IsNullOrEmpty(lastError) ? lastError : string.Empty;
		}
		
		public string Receipt { get; private set; }
    	public string Id { get; private set; }
    	public string UUID { get; private set; }
    	public long UserId { get; private set; }
		public long PurchaseDate { get; private set; }
		public int VerifyAttempts { get; private set; }
		public string LastError { get; private set; }
		
		/// <summary>
		/// A UserId of 0 matches any player, so such receipts are offered to whoever is logged in.
		/// </summary>
		public bool IsValidUser
		{
			get
			{
				return this.UserId == 0 || this.UserId == GameController.GetInstance().Client.GetPlayerTalsavikId();
			}
		}

		/// <summary>
		/// Compares whole days since the purchase date with the global
		/// "game.store.receiptexpiretime", which defaults to 5. For example, a receipt dated six
		/// days ago is expired under the default, and one dated four days ago is not. A
		/// non-positive date never expires.
		/// </summary>
		public bool IsExpired
		{
			get
			{
				if (this.PurchaseDate <= 0) return false;
				return (DateTime.Now - TimeUtils.DateTimeFromUnixTimestampMilliseconds(this.PurchaseDate)).Days >= GameController.GetGlobalInt(RECEIPT_EXPIRE_TIME_DROP, 5);
			}
		}

		/// <summary>
		/// Reverses the Base64 encoding done by EncodeReceipt. For example, "YWJj" decodes to
		/// "abc".
		/// </summary>
		public string GetDecodedReceipt()
		{
			return System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(this.Receipt));
		}

		public string EncodeReceipt(string receipt)
		{
			return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(receipt));
		}

		/// <summary>
		/// The attempt count always goes up, but an empty error keeps the previous LastError.
		/// </summary>
		public void IncrementAttempts(string error)
		{
			this.VerifyAttempts += 1;
			if (!string.IsNullOrEmpty(error))
			{
				this.LastError = error;
			}
		}

		/// <summary>
		/// The keys here are the same ones CreateOrNull reads back, so a receipt saved to disk and
		/// loaded again keeps all its fields. The stored receipt is still Base64, which is why
		/// loading passes encoded as true.
		/// </summary>
		public Hashtable ToHash()
		{
			Hashtable ret = new Hashtable();
			ret.Add("receipt", this.Receipt);
			ret.Add("id", this.Id);
			ret.Add("uuid", this.UUID);
			ret.Add("userId", this.UserId);
			ret.Add("purchaseDate", this.PurchaseDate);
			ret.Add("attempts", this.VerifyAttempts);
			ret.Add("lastError", this.LastError);
			return ret;
		}
		
		/// <summary>
		/// Builds a receipt for a purchase that has just finished. It gets a fresh UUID, the
		/// current player's id, today's date and zero attempts, and the raw receipt text is
		/// encoded.
		/// </summary>
		public static PaymentReceipt Create(PurchaseEvent purchase)
		{
			return new PaymentReceipt(purchase.Receipt,	purchase.PurchasedItem.Id, Guid.NewGuid().ToString(), GameController.GetInstance().Client.GetPlayerTalsavikId(), TimeUtils.GetUnixTimestampMilliseconds(DateTime.Today),	0, null, false);
		}
		
		/// <summary>
		/// Returns null for a null hash or for an entry without a "receipt" value. Missing fields
		/// fall back to empty or 0, which the constructor then replaces with a new UUID and today's
		/// date.
		/// </summary>
		public static PaymentReceipt CreateOrNull(Hashtable hash, bool encoded)
		{
			if (hash != null)
			{
				string receipt = hash.Get<string>("receipt", string.Empty);
				if (!string.IsNullOrEmpty(receipt))
				{
					return new PaymentReceipt(receipt, hash.Get<string>("id", string.Empty), hash.Get<string>("uuid", string.Empty),
					                          hash.Get<long>("userId", 0), hash.Get<long>("purchaseDate", 0), hash.Get<int>("attempts", 0), hash.Get<string>("lastError", string.Empty), encoded);
				}
			}	
			return null;
		}

        /// <summary>
        /// Entries that are not hashtables, or that have no receipt, are silently dropped. A null
        /// or empty array gives an empty list.
        /// </summary>
        public static List<PaymentReceipt> CreateFromArray(ArrayList array, bool encoded)
        {
            List<PaymentReceipt> list = new List<PaymentReceipt>();
            if (array != null && array.Count > 0)
            {
                for (int i = 0; i < array.Count; i++)
                {
					PaymentReceipt r = CreateOrNull(array[i] as Hashtable, encoded);		
                    if (r != null) list.Add(r);
                }				
            }	
			return list;
        }

		/// <summary>
		/// Cuts the last 10 characters off strings longer than 10. For example, a 25-character
		/// signature keeps its first 15 characters, and a 10-character one is returned unchanged.
		/// </summary>
		private string BreakeSignatureString( string signature )
		{
			if(signature.Length <= 10)
			{
				return signature;
			}
			else
			{ 
				int x = signature.Length - 10;
				return signature.Substring(0, x);
			}
		}

		/// <summary>
		/// Truncates the signature so that server validation of this receipt fails. On iOS and in
		/// the Windows editor the whole encoded receipt is cut. On Android only the "signature"
		/// field of the decoded JSON is cut, and the JSON is then encoded again. Receipts that do
		/// not parse, or that have no signature, are left as they are.
		/// </summary>
		public void BreakSignature()
		{	
			if ( Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.WindowsEditor )
			{	
				Receipt = BreakeSignatureString(Receipt);
			}
			else if(Application.platform == RuntimePlatform.Android)
			{
				string decodedReceipt = GetDecodedReceipt();
				Hashtable receiptReceipt = TaldaRio.Extensions.MiscExt.FromJSONString(decodedReceipt);
				if (receiptReceipt != null)
				{
					var signature = receiptReceipt.Get<string>("signature", string.Empty);
					if (!string.IsNullOrEmpty(signature))
					{
						receiptReceipt["signature"] = BreakeSignatureString(signature);
						this.Receipt = EncodeReceipt(TaldaRio.Extensions.MiscExt.ToJSONString(receiptReceipt));
					}
				}
			}
		}
		
		}

    	/// <summary>
    	/// These three error values are localisation keys. The first selects its popup text, and
    	/// the last two also decide, in OnPurchaseFinished, that the retry dialog is shown.
    	/// </summary>
    	public const string ERROR_ITEM_NOT_FOUND = "PopupError.PurchaseItemNotFound";
	    public const string ERROR_PENDING_RECEIPT_FOR_ITEM = "PopupError.PurchasePendingReceiptForItem";
	    public const string ERROR_VERIFICATION_FAILED = "PopupError.PurchaseVerificationFailed";
	    /// <summary>
	    /// Name of the global integer holding the number of days after which a pending receipt is
	    /// dropped.
	    /// </summary>
	    public const string RECEIPT_EXPIRE_TIME_DROP = "game.store.receiptexpiretime";
	    /// <summary>
	    /// Key of the receipt array in the pending-receipts JSON file.
	    /// </summary>
	    private const string RECEIP_LIST_KEY = "receipts";
	    /// <summary>
	    /// Values passed as reason to OnPurchaseFinished and on to the StorePurchaseCallback
	    /// subscribers.
	    /// </summary>
	    public const string RESULT_COMPLETED = "completed";
	    public const string RESULT_FAILED = "failed";
	    public const string RESULT_CANCELED = "canceled";    
	    /// <summary>
	    /// PlayerPrefs keys for the two admin-only validation switches below.
	    /// </summary>
	    public const string FailValidationKey = "game.config.store.debug.fail";
	    public const string BreakSignatureValidationKey = "game.config.store.debug.breaksignature";
	
	    /// <summary>
	    /// Static, so it stays set across instances. Once it is true, later logins skip billing
	    /// setup and only re-verify pending receipts.
	    /// </summary>
	    private static bool initialized;
	    /// <summary>
	    /// In-memory pending receipts for every user, loaded from and saved to unibillReceiptsPath.
	    /// It stays null until InitUnibill has run.
	    /// </summary>
	    private List<PaymentReceipt> unibillPendingReceiptsList;
	    private string unibillReceiptsPath;
	    /// <summary>
	    /// Static text keys for the next result popup. They are set by BeginPurchase and
	    /// overwritten by SetVerificationError and by failures inside BeginPurchase.
	    /// </summary>
	    private static string customCompleteKey;
	    private static string customFailedKey;
	    private StorePurchaseCallback purchaseCallback;
	    /// <summary>
	    /// Number of receipts verified in the current startup round, or -1 when there is no result
	    /// waiting to be reported. VerifyPendingReceipts sets it to 0, and
	    /// ShowStartupVerificationResult puts it back to -1.
	    /// </summary>
	    private int verifiedStartupReceipts = -1;
	    
	    public bool ShowStartupVerify { get; private set; }
	    public static bool UnibillReady { get; private set; }
	    
	    /// <summary>
	    /// Only admins can see this as true, although the setter writes the preference for anyone.
	    /// While it is on, every validation fails on purpose and HasPendingReceipt ignores pending
	    /// receipts.
	    /// </summary>
	    public bool FailValidation
	    {
	        get
	        {
	            return GameClient.Instance.IsPlayerAdmin() && ( PlayerPrefs.GetInt(FailValidationKey, 0) == 1 );
	            
	        }
	        
	        set
	        {
	            PlayerPrefs.SetInt(FailValidationKey, !value ? 0 : 1);
	        }
	    }

	    /// <summary>
	    /// Admin-only as well. While it is on, AddPendingReceipts corrupts each new receipt's
	    /// signature before it is validated.
	    /// </summary>
	    public bool BreakSignatureValidation
	    {
	        get
	        {
	            return GameClient.Instance.IsPlayerAdmin() && ( PlayerPrefs.GetInt(BreakSignatureValidationKey, 0) == 1 );
	            
	        }
	        
	        set
	        {
	            PlayerPrefs.SetInt(BreakSignatureValidationKey, !value ? 0 : 1);
	        }
	    }


	    /// <summary>
	    /// Handlers added here stay subscribed until removed. BeginPurchase adds its callback to
	    /// the same delegate, so every handler receives every later purchase result.
	    /// </summary>
	    public event StorePurchaseCallback PurchaseCallback
	    {
	    	add
	    	{
	    			purchaseCallback += value;
	    	}
	    	remove
	    	{
	    			purchaseCallback -= value;
	    	}
	    }
	
	    protected override void OnAwake()
	    {
	        base.OnAwake();
	        RegisterToOnLoginCompleted();
	    }
	
	    protected override void OnShutdown()
	    {
	        base.OnShutdown();
	        GameController.Instance.OnLoginCompleted -= OnLoginCompleted;
	        GameController.Instance.OnLogoutCompleted -= OnLogoutCompleted;
	    }
	    
	    /// <summary>
	    /// Only the live singleton instance subscribes. Removing each handler before adding it
	    /// keeps a second Awake from registering it twice.
	    /// </summary>
	    private void RegisterToOnLoginCompleted()
	    {
	        if (PersistentSingleton<StoreController, HideInHierarchy>.Instance == this)
	        {
	            GameController.Instance.OnLoginCompleted -= OnLoginCompleted;
	            GameController.Instance.OnLoginCompleted += OnLoginCompleted;
	
	            GameController.Instance.OnLogoutCompleted -= OnLogoutCompleted;
	            GameController.Instance.OnLogoutCompleted += OnLogoutCompleted;         
	        }
	    }
	
	    /// <summary>
	    /// The first login requests the device payment configuration and continues in InitBilling.
	    /// Later logins only re-verify pending receipts.
	    /// </summary>
	    private void OnLoginCompleted()
	    {
	        if (initialized)
	        {
	            VerifyPendingReceipts();
	        }
	        else
	        {
	            StoreSKUManager.RequestDevicePayments(new Action<string, bool>(InitBilling));
	        }
	        
	    }
	
	    /// <summary>
	    /// Saves the pending list to disk before the player changes, so no receipt from this
	    /// session is lost.
	    /// </summary>
	    private void OnLogoutCompleted()
	    {
	        FlushPendingReceipts();
	    }
	    
	    /// <summary>
	    /// The order matters here. InitUnibill loads the pending list, which VerifyPendingReceipts
	    /// then reads.
	    /// </summary>
	    void InitBilling(string unibillJson, bool success)
	    {
	        InitUnibill( unibillJson );
            InitFortumo();
	        VerifyPendingReceipts();
	        initialized = true;
	    }

	    /// <summary>
	    /// Caches the configuration JSON in PlayerPrefs under StoreSKUManager's key before
	    /// Unibiller.Initialise is called. The pending list is loaded before the purchase events
	    /// are hooked because AddPendingReceipts adds to that list when a purchase completes.
	    /// </summary>
	    private void InitUnibill( string unibillJson )
	    {
	    	PlayerPrefs.SetString(StoreSKUManager.UnibillCachedConfigPath, unibillJson);
	        unibillReceiptsPath = Utils.CombinePaths(Application.persistentDataPath, "pending_receipts.json");
	        LoadPendingReceipts(); 
	       
	        Unibiller.onBillerReady += OnUnibillReady;
	        Unibiller.onPurchaseCompleteEvent += OnUnibillPurchaseComplete;
	        Unibiller.onPurchaseFailed += OnUnibillPurchaseFailed;
	        Unibiller.onPurchaseCancelled += OnUnibillPurchaseCancelled;
	        
	        Unibiller.Initialise();
	    }

        /// <summary>
        /// Fortumo is set up only when the global flag "payment.fortumo.enable" is set. Its results
        /// arrive in OnFortumoOperation.
        /// </summary>
        private void InitFortumo()
        {
            if (GameController.GetGlobalFlag ("payment.fortumo.enable")) {
                Fortumo.FortumoPlugin.InitFortumo (new Fortumo.FortumoPlugin.FortumoCallback(OnFortumoOperation));
            }
        }
	        
	    /// <summary>
	    /// Any earlier purchasing popup is closed first, so only one exists. With a positive
	    /// timeout it waits 10 frames, then timeoutSeconds, and then closes the popup, whatever the
	    /// purchase state is by then.
	    /// </summary>
	    private static void OpenPurchasingPopup(float timeoutSeconds)
	    {
	        var currentScene = GameController.GetCurrentScene();
	        if (currentScene != null)
	        {
	            ClosePurchasingPopup();
	            currentScene.OpenPopup<PopupLoading>(
	                (p) => p.SetText(Locales.GetInstance().Get("PopupLoading.purchasing"), string.Empty),
	                null,
	                "PurchasingPopup");
	            
	            if (timeoutSeconds > 0)
	            {
	                StoreController.Instance.WaitForFramesAndExec( 10, (_) => 
	                {               
	                    StoreController.Instance.WaitForSecondAndExec(timeoutSeconds, (a) =>
	                    {
	                        ClosePurchasingPopup();
	                    });
	                });
	            }
	        }
	    }
	
	    private static void ClosePurchasingPopup()
	    {
	        var currentScene = GameController.GetCurrentScene();
	        if (currentScene != null)
	        {
	            currentScene.ClosePopup<PopupLoading>("PurchasingPopup");
	        }
	    }
	
	    /// <summary>
	    /// UnibillReady becomes true for every state, CRITICAL_ERROR included. It only means
	    /// initialisation has finished.
	    /// </summary>
	    private static void OnUnibillReady(UnibillState result)
	    {
	        switch (result)
	        {
	            case UnibillState.SUCCESS:
	                Debug.Log("Unibill success");
	                break;
	
	            case UnibillState.SUCCESS_WITH_ERRORS:
	                Debug.Log("Unibill success with errors");
	                break;
	
	            case UnibillState.CRITICAL_ERROR:
	                Debug.Log("Unibill critical error");
	                break;
	        }
	
	        UnibillReady = true;
	    }

	    /// <summary>
	    /// A one-shot report. CheckPendingReceipts sets ShowStartupVerify when a startup round
	    /// ends, and this clears the flag before showing the result.
	    /// </summary>
	    public static void ConditionalShowVerificationMessage()
	    {
	        if (StoreController.GetInstance().ShowStartupVerify)
	        {
	            StoreController.GetInstance().ShowStartupVerify = false;
	            ShowStartupVerificationResult();            
	        }
	    }

	    private static void ShowStartupVerificationResult()
	    {
	        var pendingList = StoreController.GetInstance().GetPendingReceipts();
	        
	        // Nothing is shown when receipts were never loaded, when no round is waiting to report
	        // (-1), when the player is logged out, or when the round verified nothing and nothing
	        // is left pending.
	        if (pendingList == null || 
	            (
	                pendingList.Count == 0 &&
	                StoreController.GetInstance().verifiedStartupReceipts == 0
	            )
	            ||
	            (
	                StoreController.GetInstance().verifiedStartupReceipts == -1 || (GameClient.Instance && !GameClient.Instance.IsLoggedIn)
	            ))
	        {
	            return;
	        }
	        
	        // For example, a round over three receipts in which two pass shows a toast with the
	        // count 2 and then the failure message for the one that remains.
	        if (StoreController.GetInstance().verifiedStartupReceipts > 0)
	        {
	            ToastManager.FireInfoToast(
	                Locales.GetInstance().Get("ToastMessage.Yeah"),
	                Locales.GetInstance().Get("ToastMessage.ReceiptsVerification", StoreController.GetInstance().verifiedStartupReceipts));
	        }

	        if (pendingList.Count > 0)
	        {
	            var currentScene = GameController.GetCurrentScene();
	            if (currentScene)
	            {
	                currentScene.ShowMessage(
	                    Locales.GetInstance().Get("PopupError.AutomaticPurchaseVerificationFailed"), null,
	                    (accept) =>
	                    {
	                        if (accept)
	                        {
	                            // pendingList is the filtered copy taken above, so the mail lists
	                            // this player's remaining receipts.
	                            Utils.SendPurchaseValidationFailedSupportMail(pendingList);
	                        }
	                    });
	            }
	        }

	        // Resetting to -1 makes sure the same round is not reported again.
	        StoreController.GetInstance().verifiedStartupReceipts = -1;
	    }

	    /// <summary>
	    /// Shows a dialog offering a new server check or a support mail. Accepting runs validation
	    /// again and reports through FinishUnibillPurchaseWithServer, which can open this dialog
	    /// once more if that check fails too.
	    /// </summary>
	    private static void ShowVerifyPurchaseDialog(string messageKey, PaymentReceipt receipt)
	    {
	        var currentScene = GameController.GetCurrentScene();
	        if (currentScene != null && receipt != null)
	        {
	            
	            currentScene.ShowDialog(
	
	                    "PopupError.PurchaseVerification", messageKey,
	                    (r) =>
	                    {
	                        switch (r)
	                        {
	                            case PopupGeneric.ResultCode.Accept:
	                                {
	                                    OpenPurchasingPopup(5);
	                                    StoreController.GetInstance().ValidateReceiptWithServer(receipt, 
	                                                                                            StoreController.GetInstance().FinishUnibillPurchaseWithServer);
	                                    break;
	                                }
	                            case PopupGeneric.ResultCode.Cancel:
	                                {
	                                    Utils.SendPurchaseValidationFailedSupportMail(receipt);
	                                    break;
	                                }
	                        }
	                    },
	                    true, true, "PurchaseVerification"
	                    ,"PopupError.Button.VerifyPurchase", "PopupError.Button.ContactSupport"
	                );
	        }
	    }

	    
	    /// <summary>
	    /// The single end point for purchase results. A cancel shows no popup but still notifies
	    /// the callbacks.
	    /// </summary>
	    private static void OnPurchaseFinished(string reason, PaymentReceipt receipt)
	    {
	        ClosePurchasingPopup();
	
	        if (!reason.Equals(RESULT_CANCELED))
	        {
	            var currentScene = GameController.GetCurrentScene();
	            if (currentScene != null)
	            {
	                // A verification or pending-receipt failure opens the retry dialog instead of
	                // the plain error. The key is cleared so that the next result does not reuse
	                // it.
	                if ((!string.IsNullOrEmpty(customFailedKey)) && ((customFailedKey.Equals(ERROR_PENDING_RECEIPT_FOR_ITEM)) || (customFailedKey.Equals(ERROR_VERIFICATION_FAILED))))
	                {
	                    ShowVerifyPurchaseDialog(customFailedKey, receipt);
	                    customFailedKey = null;
	                }
	                else
	                {
	                    currentScene.OpenPopup<PopupError>(
	                        (p) =>
	                        {
	                            // A custom key overrides the generic completed or failed text for
	                            // its result.
	                            p.SetText(Locales.GetInstance().Get(reason.Equals(RESULT_COMPLETED) ? ((!string.IsNullOrEmpty(customCompleteKey)) ? customCompleteKey : "PopupError.PurchaseGenericCompleted")
	                                                                                                : ((!string.IsNullOrEmpty(customFailedKey)) ? customFailedKey : "PopupError.PurchaseGenericFailed")));
	                            p.SetFeedback(reason.Equals(RESULT_COMPLETED) ? PopupError.FeedbackType.Ok : PopupError.FeedbackType.Error);
	                        }, null,
	                                              "PurchaseConfirm");
	                }
	
	            }
	        }
	        if (StoreController.GetInstance().purchaseCallback != null)
	        {
	            StoreController.GetInstance().purchaseCallback(reason, receipt);
	        }
	
	
	    }

	    private void OnUnibillPurchaseComplete(PurchaseEvent purchaseEvent)
	    {
	        Debug.Log("onPurchaseComplete");
	        FinishUnibillPurchaseWithServer(purchaseEvent, FinishUnibillPurchaseWithServer);
	    }

	    /// <summary>
	    /// An empty result means the server accepted the receipt, and any other text is the error.
	    /// The campaign list is requested in both cases.
	    /// </summary>
	    private void FinishUnibillPurchaseWithServer(string result, PaymentReceipt receipt)
	    {
	        GameClient.Instance.RequestCampaignList();
	        
	        //feedback to the user
	        if (!string.IsNullOrEmpty(result))
	        {
	            Debug.LogError(string.Format("Failed to verify purchase: {0}",result));
	        }

	        OnPurchaseFinished(!string.IsNullOrEmpty(result) ? RESULT_FAILED : RESULT_COMPLETED, receipt);
	    }
	
	    private static void OnUnibillPurchaseFailed(PurchasableItem item)
	    {
	        Debug.Log("onPurchaseFailed");
	        OnPurchaseFinished(RESULT_FAILED, null);
	    }

	    private static void OnUnibillPurchaseCancelled(PurchasableItem item)
	    {
	        Debug.Log("onPurchaseCancelled");
	        OnPurchaseFinished(RESULT_CANCELED, null);
	    }

        /// <summary>
        /// Only the string "billed" counts as success. Fortumo results carry no receipt and are not
        /// checked with the game server here.
        /// </summary>
        private static void OnFortumoOperation(string result)
        {
            if (result == "billed") {
                GameClient.Instance.RequestCampaignList();
                OnPurchaseFinished(RESULT_COMPLETED, null);
            } else {
                OnPurchaseFinished(RESULT_FAILED, null);
            }
        }

	    /// <summary>
	    /// The receipt is recorded and written to disk before the network call, so it survives a
	    /// crash or a failed request. Removal happens only on a confirmed validation.
	    /// </summary>
	    private void FinishUnibillPurchaseWithServer(PurchaseEvent purchaseEvent, Action<string, PaymentReceipt> onVerifed)
	    {
	        PaymentReceipt receipt = AddPendingReceipts(purchaseEvent);
	        
	        FlushPendingReceipts();
	
	        ValidateReceiptWithServer(receipt, onVerifed);
	    }
	
		/// <summary>
		/// Returns "??" when the item is unknown or has no localized price. BeginPurchase treats
		/// that value as "item not found".
		/// </summary>
		public static string GetProductPriceLabel(string itemId)
	    {
	        PurchasableItem item = Unibiller.GetPurchasableItemById(itemId);

            if (item != null && !String.IsNullOrEmpty(item.localizedPriceString))
	        {
	            return item.localizedPriceString;
	        }

	        Debug.LogWarning(string.Format("Failed to acquire info for store item {0}", itemId));

	        return "??";
	    }

	    /// <summary>
	    /// Looks for a receipt with the same item id from any user, whatever its age. While
	    /// FailValidation is on, existing receipts do not block a new purchase.
	    /// </summary>
	    public static bool HasPendingReceipt(string itemId)
	    {
	        return (!StoreController.GetInstance().FailValidation) && 
                (StoreController.GetInstance().FindPendingReceiptById(itemId) != null);
	    }

	    public static void BeginPurchase(
	        string itemId,            
            PaymentSystem paySystem,
	        StorePurchaseCallback callback = null, 	    
	        string customCompleteKey = null, 
	        string customFailedKey = null,
	        bool showNotification = true)
	    {
	        // Makes sure the singleton instance exists before its fields are used below.
	        if (!initialized)
	        {
	            GetInstance();
	        }
	        
	        // The callback is added, not replaced, and the custom keys are static, so they apply
	        // to whichever purchase finishes next.
	        StoreController.GetInstance().purchaseCallback += callback;
	        StoreController.customCompleteKey = customCompleteKey;
	        StoreController.customFailedKey = customFailedKey;
	
            // Only Unibill purchases are checked for an unknown item and for an unconfirmed
            // earlier receipt of the same item.
            if (paySystem == PaymentSystem.Unibill) {
                var userItem = Unibiller.GetPurchasableItemById(itemId);
                if (GetProductPriceLabel(itemId).Equals("??"))
                {
                    StoreController.customFailedKey = ERROR_ITEM_NOT_FOUND;
                    OnPurchaseFinished(RESULT_FAILED, null);
                    return;
                }
                if (HasPendingReceipt(itemId))
                {
                    StoreController.customFailedKey = ERROR_PENDING_RECEIPT_FOR_ITEM;
                    OnPurchaseFinished(RESULT_FAILED, StoreController.GetInstance().FindPendingReceiptById(itemId));
                    return;
                }
            }

	        // A player id of 0 means no player is identified, so the purchase fails before the
	        // store is contacted.
	        if (GameClient.Instance.GetPlayerTalsavikId() == 0)
	        {
	            OnPurchaseFinished(RESULT_FAILED, null);
	            return;
	        }
	
	        if (showNotification)
	        {
	            OpenPurchasingPopup(5f);
	        }
	
            switch (paySystem) {
                case PaymentSystem.Unibill:
                    Unibiller.initiatePurchase(itemId);                        
                    break;
                case PaymentSystem.Fortumo:
                    Fortumo.FortumoPlugin.MakePurchase(itemId);
                    break;
            }
	        
	    }    
	
	    /// <summary>
	    /// A missing or unreadable file gives an empty list. Expired receipts are dropped only in
	    /// memory, and the file keeps them until the next flush.
	    /// </summary>
	    private void LoadPendingReceipts()
	    {
	        Hashtable data = Utils.ReadHashFromFile(unibillReceiptsPath);
	        unibillPendingReceiptsList = data != null ? PaymentReceipt.CreateFromArray(data.GetList(RECEIP_LIST_KEY, new ArrayList()), true)	: new List<PaymentReceipt>() ;
	        ClearExpiredReceipts();
	        DumpPendingReceipts();
	    }
	
	    /// <summary>
	    /// Rewrites the whole file from memory as {"receipts": [...]}, including receipts of other
	    /// users. Nothing is written before InitUnibill has loaded the list.
	    /// </summary>
	    public void FlushPendingReceipts()
	    {
	        if (unibillPendingReceiptsList != null)
	        {
	            DumpPendingReceipts();
	            Hashtable data = new Hashtable();
	            ArrayList list = new ArrayList();
	            for (int i = 0; i < unibillPendingReceiptsList.Count; i++)
	            {
	                list.Add(unibillPendingReceiptsList[i].ToHash());
	            }
	            data.Add(RECEIP_LIST_KEY, list);
	            if (!Utils.WriteToFile(unibillReceiptsPath, data))
	            {
	                Debug.LogError(string.Format("Failed to write pending receipts '{0}' to disk", unibillReceiptsPath));
	            }
	        }
	    }

	        
	    /// <summary>
	    /// The receipt is added to the list first, and BreakSignature then changes the same object,
	    /// so the corrupted receipt is what gets flushed and validated.
	    /// </summary>
	    public PaymentReceipt AddPendingReceipts(PurchaseEvent purchaseEvent)
	    {
	        PaymentReceipt receipt = PaymentReceipt.Create(purchaseEvent);
	        Debug.Log(string.Format("Adding new receipt: '{0}'", receipt.ToHash().ToJSONString()));
	        
	        unibillPendingReceiptsList.Add(receipt);
	        if ( BreakSignatureValidation )
	        {
	        	receipt.BreakSignature();
	        }
	        return receipt;
	    }
	
		/// <summary>
		/// Matches on UUID, ignoring case, and removes only the last matching entry.
		/// </summary>
		private bool RemovePendingReceipts(PaymentReceipt receipt)
	    {
	        for (int i = unibillPendingReceiptsList.Count - 1; i >= 0; --i)
	        {
	            if (unibillPendingReceiptsList[i].UUID.EqualsIgnoreCase(receipt.UUID))
	            {
	                unibillPendingReceiptsList.RemoveAt(i);
	                return true;
	            }
	        }
	
	        return false;
	    }
	
	    /// <summary>
	    /// Scans from the end, so the most recently added receipt for the item is returned.
	    /// </summary>
	    private PaymentReceipt FindPendingReceiptById(string id)
	    {
	        for (int i = unibillPendingReceiptsList.Count - 1; i >= 0; --i)
	        {
	            if (unibillPendingReceiptsList[i].Id.EqualsIgnoreCase(id))
	            {
	                return unibillPendingReceiptsList[i];
	            }
	        }
	
	        return null;
	    }

	    private PaymentReceipt FindPendingReceiptByUUID(string uuid)
	    {
	        for (int i = unibillPendingReceiptsList.Count - 1; i >= 0; --i)
	        {
	            if (unibillPendingReceiptsList[i].UUID.EqualsIgnoreCase(uuid))
	            {
	                return unibillPendingReceiptsList[i];
	            }
	        }

	        return null;
	    }

	    private void ClearExpiredReceipts()
	    {
	        for (int i = unibillPendingReceiptsList.Count - 1; i >= 0; --i)
	        {
	            if (unibillPendingReceiptsList[i].IsExpired)
	            {
	                unibillPendingReceiptsList.RemoveAt(i);
	            }
	        }
	    }
	
	    /// <summary>
	    /// Returns null until receipts are loaded. Otherwise it returns a new list holding only
	    /// this player's unexpired receipts, plus those with UserId 0, so changing it leaves the
	    /// stored list unchanged.
	    /// </summary>
	    public List<PaymentReceipt> GetPendingReceipts()
	    {
	        if (unibillPendingReceiptsList == null)
	        {
	            return null;
	        }
	
	        List<PaymentReceipt> ret = new List<PaymentReceipt>();
	        for (int i = 0; i < unibillPendingReceiptsList.Count; i++)
	        {
	            if (unibillPendingReceiptsList[i].IsValidUser && !unibillPendingReceiptsList[i].IsExpired)
	            {
	                ret.Add(unibillPendingReceiptsList[i]);
	            }
	        }
	
	        return ret;
	    }
	
	    /// <summary>
	    /// Starts a verification round only when something is pending. Player notifications stay
	    /// disabled until CheckPendingReceipts reaches an empty list.
	    /// </summary>
	    public void VerifyPendingReceipts()
	    {
	        List<PaymentReceipt> pendingList = GetPendingReceipts();
	        if (pendingList != null && pendingList.Count > 0)
	        {
	            ShowStartupVerify = false;
	            verifiedStartupReceipts = 0;
	            GameClient.Instance.Player.DisableNotifications(); 
	            CheckPendingReceipts(pendingList);
	        }
	    }
	    
	    /// <summary>
	    /// Validates one receipt at a time, from the end of the copied list, and calls itself again
	    /// from the result callback. Failed receipts stay in the stored list and are retried in a
	    /// later round.
	    /// </summary>
	    private void CheckPendingReceipts(List<PaymentReceipt> pendingList)
	    {
	        if (pendingList != null && pendingList.Count > 0)
	        {
	            var receipt = pendingList[pendingList.Count - 1];
	            
	            ValidateReceiptWithServer(receipt, 
	                                      (result, processedReceipt) =>
	            {
	                
	                // The guard keeps an empty list from throwing if the callback comes back after
	                // the list was emptied elsewhere.
	                if (pendingList.Count > 0) pendingList.RemoveAt(pendingList.Count - 1);
	                
	                if (string.IsNullOrEmpty(result)) // validation succeeded
	                {
	                    ++verifiedStartupReceipts;
	                }
	                else
	                {
	                    Debug.LogError(string.Format("Failed to verify pending purchase: {0}. Will retry next startup.",result));
	                }
	                
	                CheckPendingReceipts(pendingList);
	            }
	           );
	        }
	        else
	        {
	            // Ends the round and sets the flag that ConditionalShowVerificationMessage reports
	            // on.
	            ShowStartupVerify = true;
	            GameClient.Instance.Player.UserVariables.ClearAccumValues();
	            GameClient.Instance.Player.EnableNotifications();
	        }
	    }
	
	    /// <summary>
	    /// Logs the pending list only for admins.
	    /// </summary>
	    private void DumpPendingReceipts()
	    {
	        if (GameClient.Instance.IsPlayerAdmin() &&
	            unibillPendingReceiptsList != null && unibillPendingReceiptsList.Count > 0)
	        {
	            Debug.Log(string.Format("Pending Receipts [{0}]", unibillReceiptsPath));
	
	            foreach (var receipt in unibillPendingReceiptsList)
	            {
	                Debug.Log(string.Format(" - {0}", receipt.ToHash().ToJSONString()));
	            }
	        }
	    }

	    /// <summary>
	    /// Marks the next result popup as a verification failure, which opens the retry dialog. It
	    /// also counts the attempt and saves it to disk before the caller is told.
	    /// </summary>
	    private void SetVerificationError(string error, PaymentReceipt receipt, Action<string, PaymentReceipt> onVerifed)
	    {	    	
	        Debug.LogError(string.Format(":STORE: VALIDATIONE ERROR: {0}", error));
	        customFailedKey = ERROR_VERIFICATION_FAILED;
	        
	        receipt.IncrementAttempts(error);
	        FlushPendingReceipts();
	        if (onVerifed != null) onVerifed(error, receipt);
	    }

	    /// <summary>
	    /// Calls onVerifed with an empty string on success or with an error text. The receipt
	    /// leaves the pending list only on success.
	    /// </summary>
	    private void ValidateReceiptWithServer(PaymentReceipt receipt, Action<string, PaymentReceipt> onVerifed)
	    {
	        //check sanity of data receipts
	        if (string.IsNullOrEmpty(receipt.Receipt))
	        {
	            SetVerificationError(string.Format("Empty or null receipt"), receipt, onVerifed);
	            return;
	        }
	
	        if (FailValidation)
	        {
	            SetVerificationError(string.Format("DEBUG: Failing Validations on purpose"), receipt, onVerifed);
	            return;
	        }
	
	        string url;
	        switch (Application.platform)
	        {   
	         // In the Windows editor no server is asked, and every receipt is accepted at once.
	         // Because the callback runs synchronously here, a startup round recurses once for
	         // each pending receipt.
	         case RuntimePlatform.WindowsEditor:
	            	RemovePendingReceipts( receipt );
	            	FlushPendingReceipts();
	            	if (onVerifed != null) onVerifed(string.Empty, receipt);
	            break;

	         // iOS sends the still-encoded receipt and the player id as form fields.
	         case RuntimePlatform.IPhonePlayer:
	            	url = string.Format("{0}/api/payment/itunes/{1}/",
	                          GameController.GetInstance().GameHost,
	                          GameController.GetInstance().gameName);
	            	Debug.Log("url: " + url);
	            	Dictionary<string, string> form = new Dictionary<string, string>();
	            	form.Add("data", receipt.Receipt);
	            	form.Add("idUser", GameController.GetInstance().Client.GetPlayerTalsavikId().ToString());
	            	HTTPClient.GetInstance().SendForm(url,
	                             	form,
	                             	//success
	                             	(text) =>
	            	{
	                	Hashtable result = XUPorterJSON.MiniJsonExtensions.hashtableFromJson(text);
	                	// The server accepts a receipt only when its JSON reply has "consume" set
	                	// to true. In any other case its "error" field, or the raw reply text,
	                	// becomes the error.
	                	if ((result != null) && result.Get<bool>("consume", false))
	                	{
	                    	Debug.Log(text);
	                    	RemovePendingReceipts(receipt); 
	                    	FlushPendingReceipts();
	                    	if (onVerifed != null) onVerifed(string.Empty, receipt);
	                	}
	                	else
	                	{
	                    	SetVerificationError(result != null ? result.Get<string>("error", text) : text, receipt, onVerifed);                    
	                	}
	            	},
	                             	//error
	                             	(error) =>
	            	{
	                	SetVerificationError(error, receipt, onVerifed);
	            	}, 60);
	            break;
	
	
	
	        case RuntimePlatform.Android:
	            	// An Android receipt is expected to be JSON holding "json" and "signature". If
	            	// the Base64-decoded text does not parse, the stored text is tried as it is.
	            	Hashtable json = receipt.GetDecodedReceipt().FromJSONString();
	            	if (json == null)
	            	{
	                	json = receipt.Receipt.FromJSONString(); //just in case!	                
	            	}
	            	if (json != null)
	            	{
		                if (GameController.GetInstance().Client.GetPlayerTalsavikId() == 0)
		                {
		                    SetVerificationError(string.Format("Can not validate purchase for user '0'!"), receipt, onVerifed);
		                }
		                else
		                {
		                    var originalJSON = json.Get<string>("json", string.Empty);
		                    if (string.IsNullOrEmpty(originalJSON))
		                    {
		                        SetVerificationError(string.Format("Original JSON not found in receipt"), receipt, onVerifed);
		                    }
		                    else
		                    {
		                        var signature = json.Get<string>("signature", string.Empty);
		                        if (string.IsNullOrEmpty(signature))
		                        {
		                            SetVerificationError(string.Format("Signature not found in receipt"), receipt, onVerifed);
		                        }
		                        else
		                        {
		                            Debug.Log("original json: " + originalJSON);
		                            Debug.Log("signature: " + signature);
		                            
		                            // The player id goes in the URL path. The original purchase
		                            // JSON is posted as the ASCII body, and the signature is sent
		                            // in the Android-Signature header.
		                            url = string.Format("{0}/api/payment/android/{1}/confirm/{2}",
		                                                GameController.GetInstance().GameHost,
		                                                GameClient.GetInstance().IdVideoGame,
		                                                GameController.GetInstance().Client.
		                                                GetPlayerTalsavikId());
		
		                            Debug.Log("url: " + url);   
	                                Dictionary<string,string> headers = new Dictionary<string, string>();
									headers["Android-Signature"] = signature;
									headers["Content-Type"] = "application/json";

		                            HTTPClient.GetInstance().Post(url,
	                                     //success
	                                     (text) =>
		                                 	{
		                                     Hashtable result = XUPorterJSON.MiniJsonExtensions.hashtableFromJson(text);
		                                     if ((result != null) && result.Get<bool>("consume", false))
		                                     {
		                                         Debug.Log(text);
		                                         RemovePendingReceipts(receipt); 
		                                         FlushPendingReceipts();
		                                         if (onVerifed != null) onVerifed(string.Empty, receipt);		                                         
		                                     }
		                                     else
		                                     {
		                                     	SetVerificationError(result != null ? result.Get<string>("error", text) : text, receipt, onVerifed);
		                                     }
		                        	},
	                                     //error
	                                     (error) =>
		                                 {
	                               		SetVerificationError(error, receipt, onVerifed);
		                                 }, System.Text.ASCIIEncoding.ASCII.GetBytes(originalJSON), headers, null, 60);

		                        }
		                    }
		                }
	            	}
	            	else
	            	{
	                	SetVerificationError("Receipt is not a hashed json receipt!", receipt, onVerifed);
	            	}                     
	            break;
	        }
	    }
	        
		/// <summary>
		/// Result is one of the RESULT_ constants. The receipt is null for failures and cancels
		/// that happen before a receipt exists, and for Fortumo.
		/// </summary>
		public delegate void StorePurchaseCallback(string Result, PaymentReceipt receipt);

		/// <summary>
		/// Selects the billing path in BeginPurchase. Only Unibill purchases produce receipts that
		/// are stored and verified.
		/// </summary>
		public enum PaymentSystem {
			Unibill,
			Fortumo
		};
	}
	
}
