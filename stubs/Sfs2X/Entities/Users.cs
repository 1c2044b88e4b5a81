// Stand-in for the SmartFox 2X client (Sfs2X): User and SFSUser, a user with its user variables.
using System.Collections.Generic;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;

namespace Sfs2X.Entities
{
    public interface User
    {
        int Id { get; }
        string Name { get; }
        bool IsItMe { get; }
        int PrivilegeId { get; }
        bool IsAdmin();
        UserVariable GetVariable(string name);
    }

    public class SFSUser : User
    {
        /// <summary>The privilege id of an administrator.</summary>
        public const int ADMIN_PRIVILEGE = 3;

        private readonly Dictionary<string, UserVariable> variables = new Dictionary<string, UserVariable>();

        public SFSUser(int id, string name, bool isItMe = false)
        {
            Id = id;
            Name = name;
            IsItMe = isItMe;
        }

        public int Id { get; private set; }

        public string Name { get; private set; }

        public bool IsItMe { get; internal set; }

        public int PrivilegeId { get; internal set; }

        public bool IsAdmin()
        {
            return PrivilegeId == ADMIN_PRIVILEGE;
        }

        public UserVariable GetVariable(string name)
        {
            UserVariable variable;
            return variables.TryGetValue(name, out variable) ? variable : null;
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
                    variables[pair.Key] = new SFSUserVariable(pair.Key, pair.Value);
                changed.Add(pair.Key);
            }
            return changed;
        }

        public override string ToString()
        {
            return string.Format("[User: {0}, Id: {1}, isMe: {2}]", Name, Id, IsItMe);
        }
    }
}
