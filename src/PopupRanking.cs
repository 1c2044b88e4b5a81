/*
 * Shows a list of friends in pages of three, either as a ranking or as challenge targets. On awake
 * the close, left and right buttons are wired, and the popup finds the label used when the list is
 * empty. Init stores the list and mode. When the list is not empty, Init builds one hidden widget
 * per child of "VirtualPlayersList" and draws the first page. The arrows move posPlayerList by
 * three and redraw, and posPlayerList is the list index shown in the first widget.
 */
using System.Collections.Generic;
using UnityEngine;
using TaldaRio;

public class PopupRanking : Popup 
{
    public GameObject RankingPlayerWidget;

	private int posPlayerList;
    private Button buttonLeft;
    private Button buttonRight;
    private List<RankingPlayerWidget> listPlayersWidget;

    private List<Friend> listPlayers;
    private bool isRanking;
    private tk2dTextMesh labelDisconnected;

    protected override void OnAwake()
    {
        base.OnAwake(); 
        var buttonClose = GetChildButton("ButtonClose");
        buttonClose.OnTouched += delegate(Button Button) { Close(); };
        buttonRight = GetChildButton("ButtonRight");
        buttonRight.OnTouched += delegate(Button Button) { ButtonRightPressed(); };
        buttonLeft = GetChildButton("ButtonLeft");
        buttonLeft.OnTouched += delegate(Button Button) { ButtonLeftPressed(); };
        labelDisconnected = GetChildLabel("LabelDisconnected");
    }

    public void Init(bool ranking, List<Friend> listPlayers)
    {
        this.listPlayers = listPlayers;
        this.isRanking = ranking;
        this.listPlayersWidget = new List<RankingPlayerWidget>();
		
		posPlayerList = 0;

		GetChildLabel("LabelTitle").text = ranking ? Locales.Instance.Get("PopupRanking.title") : Locales.Instance.Get("PopupRanking.titleChallenge");

        // An empty list only sets the empty-list text, so no widgets are built and the arrows keep
        // their prefab state.
        if (listPlayers.Count == 0)
        {
            labelDisconnected.text = ranking ? Locales.Instance.Get("PopupRanking.noFriends") : Locales.Instance.Get("PopupRanking.noFriendsChallenge");
        }
        else
        {
            labelDisconnected.gameObject.SetActive(false);
            InitPlayersList();
            DrawPlayers();
        }
    }

    private void InitPlayersList()
    {
        // One widget is made for each slot child and placed at that child's position, so the slot
        // count sets how many players one page shows.
        foreach(Transform transform in this.transform.FindChild("VirtualPlayersList"))
        {
			var playerGO = InstantiateObject(RankingPlayerWidget, transform);
            playerGO.transform.position = transform.gameObject.transform.position;
            var player = playerGO.GetComponent<RankingPlayerWidget>();
            player.gameObject.SetActive(false);
            listPlayersWidget.Add(player);
        }
    }

    private void DrawPlayers()
    {
        UpdateButtonsState();
        // count starts at the page's first index and rises for each widget, so the widgets show
        // consecutive players and each gets its list index.
        var count = posPlayerList;
        foreach(RankingPlayerWidget playerWidget in listPlayersWidget)
        {
            // Widgets past the end of the list are hidden. With 7 players on the page starting at
            // 6, only the first widget is shown.
            if (listPlayers.Count > count)
            {
                playerWidget.gameObject.SetActive(true);
				playerWidget.Init(listPlayers[count], defaultZ, isRanking, count);
                count++;
            }
            else
            {
                playerWidget.gameObject.SetActive(false);
                count++;
            }
        }
    }

    private void UpdateButtonsState()
    {
        buttonLeft.gameObject.SetActive(posPlayerList > 0);

        // Right stays visible while players remain after this page of three. With 7 players it
        // shows at 0 (7 > 3) and at 3 (7 > 6), and it hides at 6 (7 > 9 is false).
        buttonRight.gameObject.SetActive(listPlayers.Count > posPlayerList + 3);
    }

    private void ButtonLeftPressed()
    {
        posPlayerList = posPlayerList - 3;
        DrawPlayers();
    }

    private void ButtonRightPressed()
    {
        posPlayerList = posPlayerList + 3;
        DrawPlayers();
    }


}
