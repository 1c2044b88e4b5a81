using Sfs2X.Entities.Data;
using TaldaRio.Extensions;

namespace TaldaRio
{
    /// <summary>
    /// An achievement of the "lobby.achievedAchievements" list, with whether the player whose list
    /// it is has won it ("achieved", false when missing).
    /// </summary>
    public class AchievementExt : Achievement
    {
        public AchievementExt(object obj)
            : base(obj)
        {
        }

        public bool Achieved
        {
            get { return rawObj.GetBool("achieved", false); }
        }
    }
}
