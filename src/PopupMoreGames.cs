/*
 * Builds a horizontally scrolling list of other games from data passed to Init. Each entry becomes
 * a MoreGamesWidget under "GamesContainer", and a grid layout arranges the widgets. The
 * container's ScrollZone is then limited on X to the width of its bounds. OnScrollGames moves the
 * container whenever it scrolls. The intro and outro tweens slide the popup up from y = -1000 and
 * back down, and the outro ends by destroying it.
 */
using System.Collections;
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

public class PopupMoreGames : Popup 
{
    public GameObject moreGamesWidgetPrefab;

    private ScrollZone scrollZone;

    /// <summary>
    /// Each element of games is read as a Hashtable. An entry is skipped when its "android" value
    /// is not a string, or when Locales has no "PopupMoreGames." + gameName text for it.
    /// </summary>
    public void Init(ArrayList games)
    {
        
        var gamesContainer = GetChildGameObject("GamesContainer");

        for (var i = 0; i < games.Count; i++)
        {
            var game = games[i] as Hashtable;
            var link = game["android"] as string;
            if (link != null)
            {
                var gameName = game["gameName"].ToString();
                var gameDescription = Locales.Instance.Get("PopupMoreGames." + gameName);
                if (gameDescription != null)
                {
                    var gameWidget = Instantiate(moreGamesWidgetPrefab) as GameObject;
                    var moreGamesWidget = gameWidget.GetComponent<MoreGamesWidget>();
                    moreGamesWidget.Init(gameName, link);
                    gameWidget.transform.parent = gamesContainer.transform;
                }
            }
        }

        // Layout and sorting order are updated after all widgets are parented, so the bounds read
        // below include every widget.
        gamesContainer.GetComponent<GridLayout>().Layout();
        UpdateSortingOrder();

        scrollZone = this.GetChildWidget<ScrollZone>("GamesContainer");
        var buttonClose = GetChildButton("ButtonClose");
        if (buttonClose)
        {
            buttonClose.OnTouched = delegate (Button _) 
            {
                Close();
            };
        }

        scrollZone.OnScrolled += OnScrollGames;

        // A zero Y range stops vertical scrolling, so only the X limits set next allow movement.
        scrollZone.ScrollLimitsY = Vector2.zero;
        
        float lenght;

        Bounds bounds = scrollZone.GetMaxBounds();
        Vector3 size = bounds.size;
        lenght = size.x;

        // The range runs from half the content width left of the current X up to the current X.
        // For example, bounds 1200 wide at x = 0 give limits -600 to 0.
        scrollZone.ScrollLimitsX.x = scrollZone.transform.position.x + -lenght/2;
        scrollZone.ScrollLimitsX.y = scrollZone.transform.position.x;
        scrollZone.ScrollPosition = scrollZone.InitialPosition;
    }

    public override void IntroTween()
    {
        transform.position = new Vector3(0, -1000, 0);
        var moveTo = new NodeActionMoveTo(1f, Vector2.zero, false, new TaldaRio.Interpolator.ElasticOut(0.6f));

        RunAction(moveTo);
    }

    public override void OutroTween()
    { 
        var nMove = new NodeActionMoveTo(0.5f, new Vector2(0, -1000), false, new TaldaRio.Interpolator.ElasticIn(0.6f));
        NodeAction nDestroy = new NodeActionInvoke(() => { Destroy(this.gameObject); });
        NodeActionSequence seq = new NodeActionSequence(nMove, nDestroy);
        RunAction(seq);
    }

    private void OnScrollGames(ScrollZone scroll)
    {
        // Only X is copied from the scroll position into the container's local position, so Y and
        // Z stay as laid out.
        var aux = scrollZone.transform.localPosition;
        aux.x = scroll.ScrollPosition.x;
        scrollZone.transform.localPosition = aux;
    }

    private enum GameNames
    {
        bingo,
        parchis,
        domino,
        numbies,
        chupate,
        buraco,
        chinchon,
        wheeloffortune,
        locoslots
    };
}
