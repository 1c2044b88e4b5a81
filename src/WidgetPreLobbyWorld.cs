/*
 * Sets up one world button in the pre-lobby from the player's level. A world whose minimum level
 * is above the player is locked. Otherwise the cage is removed and up to three stars are turned
 * off by progress.
 */
using TaldaRio;

public class WidgetPreLobbyWorld : Button {

    public  virtual void Init(int minLevel, int maxLevel, long userLevel) {

        if (minLevel > userLevel) {
            DisableWorld(minLevel);
            return;
        }

        GetChildSprite("SpriteCageFront").gameObject.SetActive(false);
        GetChildSprite("Blocked").gameObject.SetActive(false);

        if (userLevel >= maxLevel) {
            return;
        }

        // Integer division splits the range into thirds. With min 10, max 40 and user 25, the
        // thresholds are 20, 30 and 40, so stars 2 and 3 turn off.
        int range = (maxLevel - minLevel) / 3;

        for(int i = 1; i < 4; i++) {
            if ((minLevel + (range * i)) > userLevel) {
                GetChildSprite("Star" + i).SetSprite("Star-off");
            }
        }
    }

    private void DisableWorld(int minLevel) {

        Disabled = true;
        tk2dSprite numbie = GetChildSprite("Numbie");
        // Swaps in the "-block" variant of whatever numbie sprite is showing.
        numbie.SetSprite(numbie.CurrentSprite.name + "-block");

        transform.FindChild("VirtualStars").gameObject.SetActive(false);

        GetChildLabel("LabelBlocked2").text = Locales.Instance.Get("NumbiesPreLobbyScene.Level") + " " + minLevel;
    }
}
