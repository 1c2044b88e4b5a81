// Stand-in for the SmartFox 2X client (Sfs2X): Room and SFSRoom, a room with its users and room variables.
using System.Collections.Generic;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;

namespace Sfs2X.Entities
{
    public interface Room
    {
        int Id { get; }
        string Name { get; }
        string GroupId { get; }
        bool IsGame { get; }
        int MaxUsers { get; }
        RoomVariable GetVariable(string name);
        User GetUserById(int id);
    }

    public class SFSRoom : Room
    {
        private readonly Dictionary<string, RoomVariable> variables = new Dictionary<string, RoomVariable>();
        private readonly List<User> users = new List<User>();

        public SFSRoom(int id, string name, string groupId = "default")
        {
            Id = id;
            Name = name;
            GroupId = groupId;
        }

        public int Id { get; private set; }

        public string Name { get; private set; }

        public string GroupId { get; private set; }

        public bool IsGame { get; set; }

        public int MaxUsers { get; set; }

        public RoomVariable GetVariable(string name)
        {
            RoomVariable variable;
            return variables.TryGetValue(name, out variable) ? variable : null;
        }

        public User GetUserById(int id)
        {
            return users.Find(u => u.Id == id);
        }

        internal void AddUser(User user)
        {
            if (GetUserById(user.Id) == null)
                users.Add(user);
        }

        internal void RemoveUser(User user)
        {
            users.RemoveAll(u => u.Id == user.Id);
        }

        /// <summary>
        /// Sets a variable for each key of vars (a null value removes it) and gives the names set.
        /// </summary>
        internal List<string> SetVariables(SFSObject vars)
        {
            List<string> changed = new List<string>();
            foreach (KeyValuePair<string, SFSDataWrapper> pair in vars.Entries)
            {
                if (pair.Value.Type == SFSDataType.NULL)
                    variables.Remove(pair.Key);
                else
                    variables[pair.Key] = new SFSRoomVariable(pair.Key, pair.Value);
                changed.Add(pair.Key);
            }
            return changed;
        }

        public override string ToString()
        {
            return string.Format("[Room: {0}, Id: {1}, GroupId: {2}]", Name, Id, GroupId);
        }
    }
}
