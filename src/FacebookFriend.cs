/*
 * Turns one deserialized friend entry into an object, reading the same id, name and picture fields
 * that ListInvitableFriends requests. Its only mutable state is a selection flag that callers
 * toggle or set.
 */
using System.Collections.Generic;

public class FacebookFriend
{
    public FacebookFriend(Dictionary<string, object> data)
    {
        id = !data.ContainsKey("id") ? string.Empty : (string) data["id"];
        name = !data.ContainsKey("name") ? string.Empty : (string) data["name"];
        if (data.ContainsKey("picture"))
        {
            var d_picture = data["picture"] as Dictionary<string, object>;
            if (d_picture.ContainsKey("data"))
            {
                var d_data = d_picture["data"] as Dictionary<string, object>;
                // urlImage is read from picture.data.url; when picture or its data entry is absent
                // it stays null rather than empty.
                urlImage = !d_data.ContainsKey("url") ? string.Empty : (string) d_data["url"];
            }
        }
        selected = false;
    }

    public string id { get; private set; }
    public string name { get; private set; }
    public string urlImage { get; private set; }
    public bool selected { get; private set; }

    public void ToggleSelected()
    {
        selected = !selected;
        return;
    }
    public void Select(bool select)
    {
        selected = select;
        return;
    }
}
