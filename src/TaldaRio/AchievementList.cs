using System;
using System.Collections.Generic;
using System.Linq;
using Sfs2X.Entities.Data;
using TaldaRio.Extensions;

namespace TaldaRio
{
    /// <summary>
    /// The achievements of one player, from the "lobby.achievedAchievements" reply: "a" is the
    /// array of every achievement (the fields of Achievement plus "achieved"). They are grouped by
    /// their "category", in the order the categories first appear, and inside a category by their
    /// type "t" (A for the statistics ladders, B for single feats); each group is one bar of the
    /// achievements popup and is ordered by points.
    /// </summary>
    public class AchievementList
    {
        public const string LOCALE_PREFIX = "Achievements.Category.";

        /// <summary>
        /// The type of an achievement ("t"); any other value counts as Other.
        /// </summary>
        public enum Subcategory
        {
            A,
            B,
            Other,
        }

        public class Category
        {
            public Category(string name)
            {
                Name = name ?? string.Empty;
            }

            public string Name { get; private set; }

            /// <summary>
            /// The translation of "Achievements.Category.NAME", or the name itself when there is
            /// none.
            /// </summary>
            public string LocalizedName
            {
                get
                {
                    Locales locales = Locales.GetInstance();
                    string key = LOCALE_PREFIX + Name;
                    return locales != null && locales.HasKey(key) ? locales.Get(key) : Name;
                }
            }
        }

        private readonly List<KeyValuePair<Category, IDictionary<Subcategory, AchievementExt[]>>> categories =
            new List<KeyValuePair<Category, IDictionary<Subcategory, AchievementExt[]>>>();

        public AchievementList(ISFSObject parameters)
        {
            ISFSArray array = parameters == null ? null : parameters.GetArray("a", null);
            List<AchievementExt> all = array == null ? new List<AchievementExt>() : SFSObjectWrapper<AchievementExt>.CreateFromArray(array).Where(a => a != null).ToList();

            Total = all.Count;
            Achieved = all.Count(a => a.Achieved);

            foreach (var byCategory in all.GroupBy(a => a.Category ?? string.Empty))
            {
                IDictionary<Subcategory, AchievementExt[]> groups = new Dictionary<Subcategory, AchievementExt[]>();
                foreach (var byType in byCategory.GroupBy(a => ParseSubcategory(a.GetRawObject())).OrderBy(g => g.Key))
                {
                    groups[byType.Key] = byType.OrderBy(a => a.Points).ToArray();
                }
                categories.Add(new KeyValuePair<Category, IDictionary<Subcategory, AchievementExt[]>>(new Category(byCategory.Key), groups));
            }
        }

        /// <summary> Number of achievements in the list. </summary>
        public int Total { get; private set; }

        /// <summary> Number of them the player has won. </summary>
        public int Achieved { get; private set; }

        /// <summary>
        /// A new list each time, so a caller may change it (the popup reverses and empties it).
        /// </summary>
        public List<KeyValuePair<Category, IDictionary<Subcategory, AchievementExt[]>>> Categories
        {
            get
            {
                return categories.Select(c => new KeyValuePair<Category, IDictionary<Subcategory, AchievementExt[]>>(
                    c.Key, new Dictionary<Subcategory, AchievementExt[]>(c.Value))).ToList();
            }
        }

        private static Subcategory ParseSubcategory(ISFSObject achievement)
        {
            string type = achievement.GetString("t", string.Empty);
            Subcategory result;
            return Enum.TryParse(type, false, out result) && Enum.IsDefined(typeof(Subcategory), result) && result != Subcategory.Other ? result : Subcategory.Other;
        }
    }
}
