// Stand-in for the SmartFox 2X client (Sfs2X): SFSEvent, the event names SmartFox dispatches.
using System.Collections;

namespace Sfs2X.Core
{
    /// <summary>
    /// Parameters by event: CONNECTION success (bool), errorMessage on failure; CONNECTION_LOST
    /// reason ("manual" after Disconnect, "unknown" otherwise); LOGIN user, data (SFSObject);
    /// LOGIN_ERROR and ROOM_JOIN_ERROR errorCode (short), errorMessage; LOGOUT zoneName;
    /// EXTENSION_RESPONSE cmd, params (SFSObject), room when the server names one; ROOM_JOIN room;
    /// USER_ENTER_ROOM / USER_EXIT_ROOM user, room; USER_VARIABLES_UPDATE user, changedVars
    /// (ArrayList of names); ROOM_VARIABLES_UPDATE room, changedVars; PING_PONG lagValue (int ms);
    /// ADMIN_MESSAGE message, data; SOCKET_ERROR errorMessage; log events message.
    /// </summary>
    public class SFSEvent : BaseEvent
    {
        public const string ADMIN_MESSAGE = "adminMessage";
        public const string CONNECTION = "connection";
        public const string CONNECTION_LOST = "connectionLost";
        public const string CONNECTION_RESUME = "connectionResume";
        public const string CONNECTION_RETRY = "connectionRetry";
        public const string EXTENSION_RESPONSE = "extensionResponse";
        public const string LOGIN = "login";
        public const string LOGIN_ERROR = "loginError";
        public const string LOGOUT = "logout";
        public const string PING_PONG = "pingPong";
        public const string ROOM_JOIN = "roomJoin";
        public const string ROOM_JOIN_ERROR = "roomJoinError";
        public const string ROOM_VARIABLES_UPDATE = "roomVariablesUpdate";
        public const string SOCKET_ERROR = "socketError";
        public const string USER_ENTER_ROOM = "userEnterRoom";
        public const string USER_EXIT_ROOM = "userExitRoom";
        public const string USER_VARIABLES_UPDATE = "userVariablesUpdate";

        public SFSEvent(string type, IDictionary args) : base(type, args)
        {
        }
    }
}
