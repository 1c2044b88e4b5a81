// Stand-in for the SmartFox 2X client (Sfs2X): the requests the game sends. Each writes itself as one
// message of the stand-in wire format (see SmartFox).
using System.Text.Json;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;

namespace Sfs2X.Requests
{
    public interface IRequest
    {
    }

    public abstract class BaseRequest : IRequest
    {
        /// <summary>Writes the request's fields into the message object ("op" and the rest).</summary>
        internal abstract void Write(Utf8JsonWriter writer);

        internal static void WriteParams(Utf8JsonWriter writer, ISFSObject parameters)
        {
            writer.WritePropertyName("params");
            SFSJson.WriteTypedMembers(writer, (SFSObject)(parameters ?? new SFSObject()));
        }
    }

    public class LoginRequest : BaseRequest
    {
        public LoginRequest(string userName, string password, string zoneName, ISFSObject parameters)
        {
            UserName = userName;
            Password = password;
            ZoneName = zoneName;
            Parameters = parameters;
        }

        public string UserName { get; private set; }
        public string Password { get; private set; }
        public string ZoneName { get; private set; }
        public ISFSObject Parameters { get; private set; }

        internal override void Write(Utf8JsonWriter writer)
        {
            writer.WriteString("op", "login");
            writer.WriteString("user", UserName);
            // The password is written as given, whereas the real client sends a hash of the
            // session token and the password.
            writer.WriteString("password", Password);
            writer.WriteString("zone", ZoneName);
            WriteParams(writer, Parameters);
        }

        public override string ToString()
        {
            return "LoginRequest(" + UserName + ", " + ZoneName + ")";
        }
    }

    public class LogoutRequest : BaseRequest
    {
        internal override void Write(Utf8JsonWriter writer)
        {
            writer.WriteString("op", "logout");
        }

        public override string ToString()
        {
            return "LogoutRequest";
        }
    }

    public class ExtensionRequest : BaseRequest
    {
        public ExtensionRequest(string extCmd, ISFSObject parameters, Room room = null, bool useUDP = false)
        {
            ExtCmd = extCmd;
            Parameters = parameters;
            Room = room;
            UseUDP = useUDP;
        }

        public string ExtCmd { get; private set; }
        public ISFSObject Parameters { get; private set; }
        public Room Room { get; private set; }
        public bool UseUDP { get; private set; }

        /// <summary>
        /// UseUDP is not written and the message always goes over the TCP connection, unlike the
        /// real client, which sends the request over its UDP channel when useUDP is true.
        /// </summary>
        internal override void Write(Utf8JsonWriter writer)
        {
            writer.WriteString("op", "ext");
            writer.WriteString("cmd", ExtCmd);
            WriteParams(writer, Parameters);
            writer.WriteNumber("room", Room == null ? -1 : Room.Id);
        }

        public override string ToString()
        {
            return "ExtensionRequest(" + ExtCmd + ")";
        }
    }

    public class SubscribeRoomGroupRequest : BaseRequest
    {
        public SubscribeRoomGroupRequest(string groupId)
        {
            GroupId = groupId;
        }

        public string GroupId { get; private set; }

        internal override void Write(Utf8JsonWriter writer)
        {
            writer.WriteString("op", "subscribe");
            writer.WriteString("group", GroupId);
        }

        public override string ToString()
        {
            return "SubscribeRoomGroupRequest(" + GroupId + ")";
        }
    }

    public class UnsubscribeRoomGroupRequest : BaseRequest
    {
        public UnsubscribeRoomGroupRequest(string groupId)
        {
            GroupId = groupId;
        }

        public string GroupId { get; private set; }

        internal override void Write(Utf8JsonWriter writer)
        {
            writer.WriteString("op", "unsubscribe");
            writer.WriteString("group", GroupId);
        }

        public override string ToString()
        {
            return "UnsubscribeRoomGroupRequest(" + GroupId + ")";
        }
    }
}
