// Stand-in for the SmartFox 2X client (Sfs2X): the room manager (known rooms and subscribed room groups).
using System.Collections.Generic;

namespace Sfs2X.Entities.Managers
{
    public class SFSRoomManager
    {
        private readonly Dictionary<int, Room> rooms = new Dictionary<int, Room>();
        private readonly List<string> groups = new List<string>();

        public bool ContainsGroup(string groupId)
        {
            return groups.Contains(groupId);
        }

        public Room GetRoomById(int id)
        {
            Room room;
            return rooms.TryGetValue(id, out room) ? room : null;
        }

        internal void AddRoom(Room room)
        {
            rooms[room.Id] = room;
        }

        internal void AddGroup(string groupId)
        {
            if (!groups.Contains(groupId))
                groups.Add(groupId);
        }

        internal void RemoveGroup(string groupId)
        {
            // Only the group name is dropped here; the real manager also removes the group's rooms
            // that are not joined.
            groups.Remove(groupId);
        }
    }
}
