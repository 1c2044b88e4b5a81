/*
 * Wraps server gift records as Gift objects and keeps a controller-side list of the gifts still
 * waiting for the player. Each Gift maps its raw reason string to an enum, builds a localized
 * title and description through a chain of fallbacks, and sends accept or reject requests.
 * GiftController only marks a refresh as wanted, then starts it in LateUpdate once the scene
 * allows it. HandlePendingGifts sorts the incoming gifts into auto-accepted and pending, and posts
 * the pending ones to the inbox. Accept and Reject report back through
 * NotifyGiftAccepted/NotifyGiftRejected, which drop the gift from both the list and the inbox.
 */
using System;
using System.Collections.Generic;
using TaldaRio.Extensions;
using PriroVio;
using Sfs2X.Entities.Data;
using UnityEngine;

namespace TaldaRio
{
    /// <summary>
    /// Read-only view over a gift's fields ("r" reason, "id", "b" benefit, "m" message, "ag"
    /// amount, "d", "f" sender, "rq" petition), plus the local IsUsed flag.
    /// </summary>
    public class Gift : SFSObjectWrapper<Gift>
    {
        /// <summary>
        /// Built on the first GetBenefit call that finds a "b" object. If "b" is absent it stays
        /// null, so later calls read the raw object again.
        /// </summary>
        private Benefit cachedBenefit;
        private RankExtract cachedSender;

        /// <summary>
        /// Both callbacks run only when GameClient.Get() returns a client, after the server request
        /// and before the controller is notified.
        /// </summary>
        public Action OnAccepted;
        public Action OnRejected;

        public Gift(object obj) : base(obj)
        {
        }

        /// <summary>
        /// Assigned only in UpdateObject. Until that runs it holds the enum default, Admin (0), not
        /// Unkown.
        /// </summary>
        public ReasonType Reason { get; private set; }

        public string ReasonRaw
        {
            // Returns an empty string when "r" is missing, which sends Reason to Unkown and
            // produces locale keys ending in a bare dot.
            get { return rawObj.GetString("r", string.Empty); }
        }

        public bool IsUsed { get; private set; }

        public override void UpdateObject(ISFSObject obj)
        {
            base.UpdateObject(obj);
            // Lower-casing makes the match case-insensitive, so "Give.LevelUp" maps to LevelUp.
            // Each server string must otherwise match a case label character for character.
            switch (ReasonRaw.ToLowerInvariant())
            {
                case "give.admin":
                    Reason = ReasonType.Admin;
                    break;
                case "give.levelup":
                    Reason = ReasonType.LevelUp;
                    break;
                case "give.affiliate":
                    Reason = ReasonType.Affiliate;
                    break;
                case "give.server":
                    Reason = ReasonType.Server;
                    break;
                case "give.friend.buy":
                    Reason = ReasonType.FriendBuy;
                    break;
                case "give.friend.payment":
                    Reason = ReasonType.FriendPayment;
                    break;
                case "give.friend.inventary":
                    Reason = ReasonType.FriendInventory;
                    break;
                case "give.rankweek.winner":
                    Reason = ReasonType.RankWeekWinner;
                    break;
                case "bingo.card.gift":
                    Reason = ReasonType.BingoCardGift;
                    break;
                case "give.request":
                    Reason = ReasonType.RequestGift;
                    break;
                case "restaurant.freespin":
                    Reason = ReasonType.RestaurantSlotsFreeSpins;
                    break;
                case "give.tournament.winner":
                    Reason = ReasonType.TournamentWinner;
                    break;
                case "give.subscription":
                    Reason = ReasonType.Subscription;
                    break;
                case "give.fastpromo":
                    Reason = ReasonType.FastPromo;
                    break;
                case "give.luckyball":
                    Reason = ReasonType.LuckyBallWin;
                    break;
                case "give.action":
                    Reason = ReasonType.Action;
                    break;
                case "give.minigame":
                    Reason = ReasonType.MiniGameWin;
                    break;
                case "wof.mysteryprize":
                    Reason = ReasonType.WOFMysteryPrize;
                    break;
                case "locoslots.free.spins":
                    Reason = ReasonType.LocoSlotsFreeSpins;
                    break;
                // Any string not listed lands here. IsAutoAccept then asks the player to confirm
                // whenever the amount is positive.
                default:
                    Reason = ReasonType.Unkown;
                    break;
            }
        }

        public int GetId()
        {
            // Returns -1 when "id" is missing. Equals and GetHashCode use this value, so two gifts
            // without an id compare equal.
            return rawObj.GetInt("id", -1);
        }

        public Benefit GetBenefit()
        {
            if (cachedBenefit == null)
            {
                ISFSObject benefitObj = rawObj.GetObject("b", (ISFSObject)null);
                cachedBenefit = benefitObj == null ? null : new Benefit(benefitObj);
            }
            return cachedBenefit;
        }

        /// <summary>
        /// Fallback order is the gift's own message, then the benefit's text, then the locale entry
        /// keyed by the raw reason, then the generic benefit text. An empty string at any step
        /// moves on to the next one.
        /// </summary>
        public string GetLocalDescription()
        {
            string message = GetMessage();
            if (!string.IsNullOrEmpty(message))
            {
                return message;
            }
            Benefit benefit = GetBenefit();
            if (benefit != null)
            {
                string benefitText = benefit.GetLocalText();
                if (!string.IsNullOrEmpty(benefitText))
                {
                    return benefitText;
                }
            }
            string description = null;
            // For ReasonRaw "give.levelup" the key is "Gifts.Description.give.levelup". The raw,
            // not lower-cased, reason is used, so its casing must match the locale key.
            if (PersistentSingleton<Locales, HideInHierarchy>.Instance.TryGet(string.Format("Gifts.Description.{0}", ReasonRaw), out description, new object[0]))
            {
                return description;
            }
            return PersistentSingleton<Locales, HideInHierarchy>.Instance.Get("Gifts.Benefit.Generic", new object[0]);
        }

        /// <summary>
        /// Same chain as the description without the message step: benefit title, then
        /// "Gifts.Title.&lt;raw reason&gt;", then the generic title.
        /// </summary>
        private string GetLocalTitleInternal()
        {
            Benefit benefit = GetBenefit();
            if (benefit != null)
            {
                string benefitTitle = benefit.GetLocalTitleText();
                if (!string.IsNullOrEmpty(benefitTitle))
                {
                    return benefitTitle;
                }
            }
            string title = null;
            if (PersistentSingleton<Locales, HideInHierarchy>.Instance.TryGet(string.Format("Gifts.Title.{0}", ReasonRaw), out title, new object[0]))
            {
                return title;
            }
            return PersistentSingleton<Locales, HideInHierarchy>.Instance.Get("Gifts.TitleGeneric", new object[0]);
        }

        public string GetLocalTitle()
        {
            string title = GetLocalTitleInternal();
            // With an amount of 3 the title becomes "Title (x3)". An amount of 1, 0 or a missing
            // "ag" (-1) leaves the title unchanged.
            if (GetAmount() > 1)
            {
                title = string.Format("{0} (x{1})", title, GetAmount());
            }
            return title;
        }

        public string GetMessage()
        {
            return rawObj.GetString("m", string.Empty);
        }

        public int GetAmount()
        {
            return rawObj.GetInt("ag", -1);
        }

        public long GetExpirationDate()
        {
            return rawObj.GetLong("d", -1L);
        }

        public RankExtract GetSender()
        {
            if (cachedSender == null)
            {
                // Takes the first inner array of "f" and turns it into a RankExtract through
                // NullChain. Only a non-null result is cached, so a missing sender is looked up
                // again on each call.
                cachedSender = rawObj.GetArray("f", (ISFSArray)null)
                    .GetArray(0, (ISFSArray)null)
                    .NullChain<ISFSArray, RankExtract>(data => new RankExtract(data));
            }
            return cachedSender;
        }

        public bool IsPetition()
        {
            return rawObj.GetBool("rq", false);
        }

        /// <summary>
        /// Petitions never auto-accept. Bingo card, WOF mystery prize, LocoSlots free spins and
        /// unknown reasons auto-accept only when the amount is 0 or below, and every other reason
        /// always does. A BingoCardGift with ag=2 gives false, while the same gift with no "ag"
        /// (-1) gives true.
        /// </summary>
        public bool IsAutoAccept()
        {
            return !IsPetition()
                && !((Reason == ReasonType.BingoCardGift
                      || Reason == ReasonType.WOFMysteryPrize
                      || Reason == ReasonType.LocoSlotsFreeSpins
                      || Reason == ReasonType.Unkown)
                     && GetAmount() > 0);
        }

        /// <summary>
        /// Does nothing, and leaves IsUsed false, when there is no client. Otherwise it sends the
        /// request, fires OnAccepted, lets the controller remove the gift from PendingGifts and the
        /// inbox, and only then marks the gift used.
        /// </summary>
        public void Accept()
        {
            GameClient client = GameClient.Get();
            if (client != null)
            {
                Debug.Log(string.Format(":GIFT: Accepting gift:{0}", this));
                client.RequestAcceptGift(GetId(), true);
                if (OnAccepted != null)
                {
                    OnAccepted();
                }
                PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.GetInstance().GiftController.NotifyGiftAccepted(this);
                IsUsed = true;
            }
        }

        /// <summary>
        /// Shows a confirm dialog for this gift. If it ends up accepted and gifts remain, it opens
        /// the first remaining pending gift the same way, so the player steps through the list one
        /// dialog at a time. Index 0 is a different gift because Accept already removed this one
        /// from PendingGifts. Declining ends the chain and leaves the gift pending.
        /// </summary>
        public void AcceptChain()
        {
            GameController gameController = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance;
            Scene scene = !gameController ? null : gameController.CurrentScene;
            if (!IsUsed && scene)
            {
                scene.ShowMessage(GetLocalDescription(), GetLocalTitle(), accept =>
                {
                    if (accept)
                    {
                        Accept();
                    }
                    GameController controller = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance;
                    if (IsUsed && controller != null && controller.GiftController != null && controller.GiftController.PendingGifts.Count > 0)
                    {
                        controller.GiftController.PendingGifts[0].AcceptChain();
                    }
                }, null, true, null);
            }
        }

        /// <summary>
        /// Single dialog with no chaining. Declining neither rejects the gift nor marks it used, so
        /// it stays pending.
        /// </summary>
        public void AcceptWithDialog()
        {
            GameController gameController = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance;
            Scene scene = !gameController ? null : gameController.CurrentScene;
            if (!IsUsed && scene)
            {
                scene.ShowMessage(GetLocalDescription(), GetLocalTitle(), accept =>
                {
                    if (accept)
                    {
                        Accept();
                    }
                }, null, true, null);
            }
        }

        /// <summary>
        /// Mirrors Accept with a false flag, firing OnRejected and the controller's rejection path
        /// instead.
        /// </summary>
        public void Reject()
        {
            GameClient client = GameClient.Get();
            if (client != null)
            {
                Debug.Log(string.Format(":GIFT: Rejecting gift:{0}", this));
                client.RequestAcceptGift(GetId(), false);
                if (OnRejected != null)
                {
                    OnRejected();
                }
                PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.GetInstance().GiftController.NotifyGiftRejected(this);
                IsUsed = true;
            }
        }

        /// <summary>
        /// Returns true whenever IsAutoAccept holds, whether or not Accept found a client.
        /// HandlePendingGifts keeps only the gifts for which it returns false.
        /// </summary>
        public bool TryToAutoAccept()
        {
            if (IsAutoAccept())
            {
                Accept();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Equality by id lets PendingGifts.Remove find a gift even when the instance passed in is
        /// a different object with the same id.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            return GetType() == obj.GetType() && GetId() == ((Gift)obj).GetId();
        }

        public override int GetHashCode()
        {
            return GetId();
        }

        public override string ToString()
        {
            return string.Format("<{0} ID:{1}, IsUsed:{2}, ReasonRaw:{3}, IsPetition:{4}>", GetType(), GetId(), IsUsed, ReasonRaw, IsPetition());
        }

        public enum ReasonType
        {
            Unkown = -1,
            Admin = 0,
            LevelUp = 1,
            Affiliate = 2,
            Server = 3,
            FriendBuy = 4,
            FriendPayment = 5,
            FriendInventory = 6,
            RankWeekWinner = 7,
            BingoCardGift = 8,
            RequestGift = 9,
            RestaurantSlotsFreeSpins = 10,
            TournamentWinner = 11,
            Subscription = 12,
            FastPromo = 13,
            LuckyBallWin = 14,
            Action = 15,
            MiniGameWin = 16,
            WOFMysteryPrize = 17,
            LocoSlotsFreeSpins = 18,
        }
    }

    /// <summary>
    /// Owns the pending-gift list and the refresh state for the gift inbox.
    /// </summary>
    public class GiftController : MonoBehaviour
    {
        protected GameClient gameClient;

        public GiftListDelegate OnGiftsReceived;
        public GiftDelegate OnGiftAccepted;
        public GiftDelegate OnGiftRejected;

        /// <summary>
        /// refreshing is set from the moment a request starts until HandlePendingGifts runs, which
        /// blocks new requests. refreshPending records that a refresh is wanted but not yet
        /// started.
        /// </summary>
        private bool refreshing;
        private bool refreshPending;

        /// <summary>
        /// Public and shared with Gift.AcceptChain, which reads index 0 as the next gift to show.
        /// </summary>
        public List<Gift> PendingGifts = new List<Gift>();

        private void Awake()
        {
            // Keeps the component across scene loads so the list and flags survive scene changes.
            DontDestroyOnLoad(this);
        }

        private void Start()
        {
            gameClient = GameClient.Get();
        }

        /// <summary>
        /// Only records the wish. The request itself waits for LateUpdate.
        /// </summary>
        private void RefreshGifts()
        {
            refreshPending = true;
        }

        private void RefreshGiftsWorker()
        {
            if (!refreshing)
            {
                refreshing = true;
                if (gameClient != null)
                {
                    gameClient.RequestStoreGifts();
                }
            }
        }

        private void LateUpdate()
        {
            if (refreshPending && !refreshing)
            {
                GameController gameController = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance;
                Scene scene = gameController == null ? null : gameController.CurrentScene;
                // A refresh is deferred while on the login scene or while a system or loading
                // popup is open. The flag stays set, so the check repeats next frame.
                if (scene != null && !scene.IsLogin && !scene.IsPopupOpen<PopupSystem>(null) && !scene.IsPopupOpen<PopupLoading>(null))
                {
                    refreshPending = false;
                    RefreshGiftsWorker();
                }
            }
        }

        /// <summary>
        /// A refresh is wanted only when the reported count is positive and differs from the list.
        /// A report of 3 with 3 pending does nothing, and a report of 0 never triggers one even if
        /// the list is non-empty.
        /// </summary>
        public void CheckForGifts(int numPendingGifts)
        {
            if (!refreshing && numPendingGifts > 0 && numPendingGifts != PendingGifts.Count)
            {
                RefreshGifts();
            }
        }

        public void HandlePendingGifts(long sendTime, List<Gift> pendingGifts)
        {
            refreshing = false;
            PendingGifts.Clear();
            // Walking backwards stores pending gifts in reverse input order. A gift auto-accepted
            // here calls NotifyGiftAccepted before it was ever added, so its Remove finds nothing.
            for (int i = pendingGifts.Count - 1; i >= 0; i--)
            {
                Gift gift = pendingGifts[i];
                if (!gift.TryToAutoAccept())
                {
                    PendingGifts.Add(gift);
                }
            }
            if (PendingGifts.Count > 0)
            {
                for (int i = 0; i < PendingGifts.Count; i++)
                {
                    // Each pending gift is posted to the inbox. The notify methods later remove
                    // the entry by the key "GIFT:<id>".
                    PersistentSingleton<PSPluginController, ShowInHierarchy>.Instance.InboxController.AddMessage(
                        new InboxController.InboxMessage(new GiftMessage(PendingGifts[i])));
                }
                if (OnGiftsReceived != null)
                {
                    OnGiftsReceived(PendingGifts);
                }
            }
        }

        /// <summary>
        /// Removes the inbox entry and the list element, matched by id through Equals, then raises
        /// OnGiftAccepted.
        /// </summary>
        public void NotifyGiftAccepted(Gift gift)
        {
            PersistentSingleton<PSPluginController, ShowInHierarchy>.Instance.InboxController.RemoveMessage(string.Format("GIFT:{0}", gift.GetId()));
            PendingGifts.Remove(gift);
            if (OnGiftAccepted != null)
            {
                OnGiftAccepted(gift);
            }
        }

        /// <summary>
        /// Same steps as acceptance, ending with OnGiftRejected instead.
        /// </summary>
        public void NotifyGiftRejected(Gift gift)
        {
            PersistentSingleton<PSPluginController, ShowInHierarchy>.Instance.InboxController.RemoveMessage(string.Format("GIFT:{0}", gift.GetId()));
            PendingGifts.Remove(gift);
            if (OnGiftRejected != null)
            {
                OnGiftRejected(gift);
            }
        }

        public delegate void GiftDelegate(Gift gift);

        public delegate void GiftListDelegate(List<Gift> gifts);
    }
}
