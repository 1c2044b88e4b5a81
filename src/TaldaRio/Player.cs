using System;
using System.Collections.Generic;
using Sfs2X.Entities.Data;
using TaldaRio.Extensions;

namespace TaldaRio
{
    /// <summary>
    /// The logged-in player: the game server's values (UserVariables), the profile the login
    /// carries (birthday, gender, validated account), friends, benefits and the loyalty and level
    /// ranges. GameClient makes one and keeps it across logins.
    /// </summary>
    public class Player
    {
        /// <summary> The numbers are the login's "g" byte. </summary>
        public enum GenderType : byte
        {
            Unknown = 0,
            Male = 1,
            Female = 2,
        }

        public event Action OnBenefitsUpdated;
        public event Action OnFriendsUpdated;
        /// <summary> The argument tells whether the change should be animated. </summary>
        public event Action<bool> OnUserVariablesUpdated;

        public Player()
        {
            UserVariables = new UserVariables(0);
            Friends = new List<Friend>();
            Benefits = new List<Benefit>();
            LoyaltyRanges = new List<RangeInfo>();
            LevelRanges = new List<RangeInfo>();
            Gender = GenderType.Unknown;
            NotifyVariablesUpdated = true;
        }

        public UserVariables UserVariables { get; private set; }
        public List<Friend> Friends { get; private set; }
        public List<Benefit> Benefits { get; private set; }
        public List<RangeInfo> LoyaltyRanges { get; private set; }
        public List<RangeInfo> LevelRanges { get; private set; }

        public DateTime Birthday { get; set; }
        public GenderType Gender { get; set; }
        public bool AccountValidated { get; set; }

        /// <summary>
        /// False while the store verifies pending purchases, so the currency widgets do not show
        /// each change; EnableNotifications brings them up to date.
        /// </summary>
        public bool NotifyVariablesUpdated { get; private set; }

        /// <summary> 0 when the birthday is not known. </summary>
        public int BirthYear
        {
            get { return Birthday == default(DateTime) ? 0 : Birthday.Year; }
        }

        /// <summary> Whole years since the birthday, 0 when it is not known. </summary>
        public int Age
        {
            get
            {
                if (Birthday == default(DateTime))
                    return 0;
                DateTime today = DateTime.Today;
                int age = today.Year - Birthday.Year;
                if (Birthday.Date > today.AddYears(-age))
                    age--;
                return Math.Max(0, age);
            }
        }

        /// <summary> "MALE", "FEMALE" or "UNKNOWN"; its first letter is the one-letter code. </summary>
        public string GenderUpper
        {
            get { return Gender.ToString().ToUpperInvariant(); }
        }

        #region User variables

        /// <summary> From the reply of "lobby.userVariables" about this player. </summary>
        public void UpdateUserVariables(ServerCommand command)
        {
            UserVariables.UpdateUser(command);
            NotifyUserVariablesUpdated(true);
        }

        /// <summary> From a SmartFox user variables update of this player's user. </summary>
        public void UpdateUserVariables(Sfs2X.Entities.User user, List<string> changedVars)
        {
            if (changedVars != null && !changedVars.Contains(UserVariables.CORE_VARIABLE))
                return;
            UserVariables.UpdateUser(user);
            NotifyUserVariablesUpdated(true);
        }

        public void DisableNotifications()
        {
            NotifyVariablesUpdated = false;
        }

        /// <summary>
        /// Turns notifications back on; with notify the widgets are brought up to the current
        /// values at once, animated or not.
        /// </summary>
        public void EnableNotifications(bool animate = true, bool notify = true)
        {
            NotifyVariablesUpdated = true;
            if (notify)
                NotifyUserVariablesUpdated(animate);
        }

        private void NotifyUserVariablesUpdated(bool animate)
        {
            if (OnUserVariablesUpdated != null)
                OnUserVariablesUpdated(animate);
        }

        #endregion

        #region Friends

        /// <summary> The "f" array of "lobby.listfriends": one object per friend. </summary>
        public void AddFriends(ISFSObject parameters)
        {
            ISFSArray friends = parameters == null ? null : parameters.GetArray("f", null);
            if (friends == null)
                return;
            for (int i = 0; i < friends.Size(); i++)
            {
                ISFSObject friend = friends.GetObject(i, null);
                if (friend != null)
                    AddOrUpdate(friend.GetLong("id", -1L), f => f.UpdateFriend(friend), () => new Friend(friend));
            }
            NotifyFriendsUpdated();
        }

        /// <summary> The "ud" array of "lobby.listUsers": one array per user in the lobby. </summary>
        public void AddFriends(ISFSArray usersData)
        {
            if (usersData == null)
                return;
            for (int i = 0; i < usersData.Size(); i++)
            {
                ISFSArray user = usersData.GetArray(i, null);
                if (user != null)
                {
                    Friend friend = new Friend(user);
                    AddOrUpdate(friend.TalsavikId, null, () => friend);
                }
            }
            NotifyFriendsUpdated();
        }

        /// <summary> The platform friend list. </summary>
        public void AddFriends(List<FriendExtract> friends)
        {
            if (friends == null)
                return;
            foreach (FriendExtract friend in friends)
            {
                if (friend != null)
                    AddOrUpdate(friend.Relationship.User.Id, f => f.UpdateFriend(friend), () => new Friend(friend));
            }
            NotifyFriendsUpdated();
        }

        public void UpdateFriend(ISFSObject parameters)
        {
            if (parameters == null)
                return;
            AddOrUpdate(parameters.GetLong("id", -1L), f => f.UpdateFriend(parameters), () => new Friend(parameters));
            NotifyFriendsUpdated();
        }

        public void UpdateFriend(FriendExtract friend)
        {
            if (friend == null)
                return;
            AddOrUpdate(friend.Relationship.User.Id, f => f.UpdateFriend(friend), () => new Friend(friend));
            NotifyFriendsUpdated();
        }

        /// <summary>
        /// Updates the friend with that id, or adds a new one. An update of null replaces the
        /// entry.
        /// </summary>
        private void AddOrUpdate(long talsavikId, Action<Friend> update, Func<Friend> create)
        {
            int index = Friends.FindIndex(f => f.TalsavikId == talsavikId);
            if (index < 0)
                Friends.Add(create());
            else if (update != null)
                update(Friends[index]);
            else
                Friends[index] = create();
        }

        private void NotifyFriendsUpdated()
        {
            if (OnFriendsUpdated != null)
                OnFriendsUpdated();
        }

        #endregion

        #region Benefits and ranges

        /// <summary> The "ben" array of "lobby.benefits" replaces every benefit. </summary>
        public void UpdateBenefits(ISFSArray benefits)
        {
            Benefits = benefits == null ? new List<Benefit>() : SFSObjectWrapper<Benefit>.CreateFromArray(benefits);
            Benefits.RemoveAll(b => b == null);
            if (OnBenefitsUpdated != null)
                OnBenefitsUpdated();
        }

        /// <summary> The benefit whose raw description ("de") is that text, or null. </summary>
        public Benefit FindBenefit(string description)
        {
            return Benefits.Find(b => string.Equals(b.DescriptionRaw, description, StringComparison.InvariantCultureIgnoreCase));
        }

        public Benefit FindBenefit(Benefit.BenefitDesc description)
        {
            return Benefits.Find(b => b.Description == description);
        }

        public bool HasBenefit(string description)
        {
            return FindBenefit(description) != null;
        }

        public bool HasBenefit(Benefit.BenefitDesc description)
        {
            return FindBenefit(description) != null;
        }

        public void UpdateRanges(List<RangeInfo> loyaltyRanges, List<RangeInfo> levelRanges)
        {
            LoyaltyRanges = loyaltyRanges ?? new List<RangeInfo>();
            LevelRanges = levelRanges ?? new List<RangeInfo>();
        }

        /// <summary>
        /// The player's segment for ads: the position of the level range ("status") that holds
        /// the player's level, 0 when the ranges are not known or none holds it.
        /// </summary>
        public int GetSegmentationCode()
        {
            int level = UserVariables.Level;
            int index = LevelRanges.FindIndex(r => r != null && r.MinLvl <= level && level <= r.MaxLvl);
            return Math.Max(0, index);
        }

        #endregion
    }
}
