/*
 * Wraps a SmartFoxServer data object that describes an achievement, and reads each property on
 * demand from the wrapped rawObj by key. UpdateObject refreshes the wrapped data and rebuilds the
 * benefits array from the "ben" array, and ToString relies on that array. Equality and hashing
 * compare Id alone.
 */
using Sfs2X.Entities.Data;
using System;
namespace TaldaRio
{
    /** Contains information about an acheivement */
    public class Achievement : SFSObjectWrapper<Achievement>
    {
        public Benefit[] benefits;

        public Achievement(object obj)
            : base(obj)
        {

        }

        public int Points
        {
            get { return rawObj.GetInt("points"); }
        }

        public string Id
        {
            get { return rawObj.GetUtfString("id"); }
        }

        public string Title
        {
            get { return rawObj.GetUtfString("title"); }
        }

        public string Description
        {
            get { return rawObj.GetUtfString("description"); }
        }

        public string Category
        {
            get { return rawObj.GetUtfString("category"); }
        }

        public string ImageUrl
        {
            get { return rawObj.GetUtfString("image"); }
        }

        public override void UpdateObject(ISFSObject obj)
        {
            base.UpdateObject(obj);
            // If the "ben" key is missing, benefits becomes an empty array rather than null, so
            // the loop in ToString can still read benefits.Length.
            if (rawObj.ContainsKey("ben"))
            {
                benefits = SFSObjectWrapper<Benefit>.CreateFromArray(rawObj.GetSFSArray("ben")).ToArray();
            }
            else
            {
                benefits = new Benefit[0]; // no benefits from this achievement
            }
        }

        public bool IsTypeA()
        {
            return IsTypeA(rawObj);
        }

        /** Type A achievements are typical "statistics" achievements. */
        public static Boolean IsTypeA(ISFSObject achievement)
        {
            // achievements of type A will have a t parameter set to "A"
            return achievement.ContainsKey("t") && achievement.GetUtfString("t").Equals("A");
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            // Checks for this exact type, so an instance of a subclass never equals an
            // Achievement, even when the Ids match.
            if (obj.GetType() != typeof(Achievement))
                return false;

            return ((Achievement)obj).Id == this.Id;
        }

        public override int GetHashCode()
        {
            // Hashes only Id, as Equals compares it, so equal achievements get the same hash.
            return Id.GetHashCode();
        }

        public override String ToString()
        {
            string str = "\nAchievement [id=" + Id + ", imageUrl=" + ImageUrl + ", points=" + Points + ", title=" + Title + ", description=" + Description
                    + ", category=" + Category + ", [benefits=";
            // Each benefit's text is appended directly after the previous one, with no separator.
            for (int i = 0; i < benefits.Length; i++)
            {
                str += benefits[i].ToString();
            }

            return str + "]";
        }
    }
}
