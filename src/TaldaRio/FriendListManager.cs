using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio
{
    /// <summary>
    /// The player's platform friends and the friend list panel of the corner menu. The list comes
    /// from the platform API: GET /api/social/friends answers {"friends": [FriendExtract, ...]},
    /// and GET /api/social/friends/ID one FriendExtract, which "friend.online" and
    /// "friend.offline" ask for. Each answer goes to the current scene (its friends and toasts)
    /// and to the panel.
    /// </summary>
    public class FriendListManager : PersistentSingleton<FriendListManager, ShowInHierarchy>
    {
        public const string FRIENDS_API = "/social/friends";
        public const string WIDGET_PREFAB = "Prefabs/Widgets/WidgetFriendList";

        private readonly List<FriendExtract> friends = new List<FriendExtract>();
        private WidgetFriendList widgetFriendList;

        /// <summary> The panel, made from its prefab the first time it is asked for. </summary>
        public WidgetFriendList WidgetFriendList
        {
            get
            {
                if (widgetFriendList == null)
                {
                    GameObject go = Instantiate(Resources.Load(WIDGET_PREFAB)) as GameObject;
                    widgetFriendList = go == null ? null : go.GetComponent<WidgetFriendList>();
                    if (widgetFriendList != null)
                    {
                        widgetFriendList.Init();
                        if (friends.Count > 0)
                            widgetFriendList.UpdateFriends(friends);
                    }
                }
                return widgetFriendList;
            }
        }

        /// <summary> Asks for the whole list again. </summary>
        public void InitFriendList()
        {
            Rest.Get(FRIENDS_API, OnReceivedFriendList, error => Debug.LogWarning(":FRIENDS: list failed: " + error));
        }

        /// <summary> Asks for one friend whose state changed, online or not. </summary>
        public void RequestFriendInfo(long idUser, bool online)
        {
            Rest.Get(string.Format("{0}/{1}", FRIENDS_API, idUser), text => OnReceivedFriendInfo(text, online),
                error => Debug.LogWarning(string.Format(":FRIENDS: friend {0} failed: {1}", idUser, error)));
        }

        private static RESTClient Rest
        {
            get { return PersistentSingleton<RESTClient, HideInHierarchy>.GetInstance(); }
        }

        private void OnReceivedFriendList(string text)
        {
            Hashtable answer = text.FromJSONString();
            ArrayList list = answer == null ? null : answer.GetList("friends", null);

            friends.Clear();
            if (list != null)
                friends.AddRange(SFSObjectWrapper<FriendExtract>.CreateFromArray(list));

            if (widgetFriendList != null && friends.Count > 0)
                widgetFriendList.UpdateFriends(friends);

            Scene scene = GameController.GetCurrentScene();
            if (scene != null)
                scene.OnReceivedNewListFriends(new List<FriendExtract>(friends));
        }

        private void OnReceivedFriendInfo(string text, bool online)
        {
            Hashtable answer = text.FromJSONString();
            FriendExtract friend = answer == null ? null : SFSObjectWrapper<FriendExtract>.CreateOrNull(answer);
            if (friend == null)
                return;

            int index = friends.FindIndex(f => f.Relationship.User.Id == friend.Relationship.User.Id);
            if (index >= 0)
                friends[index] = friend;
            else
                friends.Add(friend);

            if (widgetFriendList != null)
                widgetFriendList.UpdateFriends(friends);

            Scene scene = GameController.GetCurrentScene();
            if (scene != null)
            {
                if (online)
                    scene.OnReceivedNewFriend(friend);
                else
                    scene.OnFriendOffline(friend);
            }
        }
    }
}
