/*
 * Drives the score bar: two player panels, a countdown timer and its sound cues.
 * UpdateTimeRemaining arms the cues and starts the countdown toward the server expiry, shifted by
 * the client's time offset. OnUpdate then plays each cue at most once while it is the local
 * player's turn.
 */
using TaldaRio;
using UnityEngine;
using System.Collections;

public class WidgetGamePoints : WidgetContainer {
	private WidgetGamePlayer player1;
	private WidgetGamePlayer player2;
    private TimerWidget timerWidget;

    /// <summary>
    /// Cue flags; the two ints hold the next second at which the tick and countdown sounds are due,
    /// 0 when disarmed.
    /// </summary>
    private bool launchedTimer60;
    private bool launchedTimer45;
    private bool launchedTimer30;
    private int launchedTimer20;
    private int launchedTimer10;
    private bool launchedTimer0;
    private bool isMyTurn = false;

    protected override void OnAwake () {
		base.OnAwake ();
		
		player1 = GetChildWidget<WidgetGamePlayer>("Player1");
		player2 = GetChildWidget<WidgetGamePlayer>("Player2");
		timerWidget = GetChildWidget<TimerWidget>("TimerWidget");

        // Starts disarmed so no sound plays before the first UpdateTimeRemaining.
        ResetTimer(true);
    }
	
	public void Init() {
		ResetPoints();
    }
	
	protected override void OnUpdate ()
    {
        base.OnUpdate();
        if (isMyTurn)
        {
            // One else-if chain, so at most one cue per frame: the countdown sound at 10 down to
            // 1, the tick sound at 20, 18, 16, 14 and 12.
            if (timerWidget.Seconds <= 0 && !launchedTimer0)
            {
                AudioManager.GetInstance().PlaySound("Numbies/Audio/Sounds/timeFinish", -1, true);
                launchedTimer0 = true;
            }
            else if (timerWidget.Seconds > 0 && timerWidget.Seconds == launchedTimer10)
            {
                AudioManager.GetInstance().PlaySound("Numbies/Audio/Sounds/countDown", -1, true);
                launchedTimer10 -= 1;
            }
            else if (timerWidget.Seconds > 10 && timerWidget.Seconds == launchedTimer20)
            {
                AudioManager.GetInstance().PlaySound("Numbies/Audio/Sounds/tictac", -1, true);
                launchedTimer20 -= 2;
            }
            else if (timerWidget.Seconds == 30 && !launchedTimer30)
            {
                AudioManager.GetInstance().PlaySound("Numbies/Audio/Sounds/cucu", 0.2f, true);
                launchedTimer30 = true;
            }
            else if (timerWidget.Seconds == 45 && !launchedTimer45)
            {
                AudioManager.GetInstance().PlaySound("Numbies/Audio/Sounds/cucu", 0.2f, true);
                launchedTimer45 = true;
            }
            else if (timerWidget.Seconds == 60 && !launchedTimer60)
            {
                AudioManager.GetInstance().PlaySound("Numbies/Audio/Sounds/cucu", 0.2f, true);
                launchedTimer60 = true;
            }
        }
    }
	
	public void ResetPoints() {
		StartCoroutine(UpdatePoints(0, 0));
	}

    private void ResetTimer(bool launched)
    {
        launchedTimer60 = launched; 
        launchedTimer45 = launched;
        launchedTimer30 = launched;
        // Disarmed counters are 0, which the > 0 and > 10 checks never match.
        launchedTimer20 = launched == true ? 0 : 20;
        launchedTimer10 = launched == true ? 0 : 10;
        launchedTimer0 = launched;
    }
	
	public void UpdatePlayers(long idPlayer1, long idPlayer2) {
		player1.UpdatePlayer(idPlayer1);
		player2.UpdatePlayer(idPlayer2);
	}
	
	public IEnumerator UpdatePoints(long pointsPlayer1, long pointsPlayer2) {
		player1.UpdatePoints(pointsPlayer1);
		player2.UpdatePoints(pointsPlayer2);
		yield return null;
	}
	
	public void UpdateTimeRemaining(long expires, long lastUpdate, bool isMyTurn) {
	    this.isMyTurn = isMyTurn;
        // Re-arms every cue on each update, so a cue already played can play again after a new
        // expiry arrives.
        ResetTimer(false);
        long millis = TimeUtils.CurrentTimeMillis();
        // Expiry in server time, shifted into local time by gameClient.TimeOffset before the
        // countdown starts from now.
        long time = expires + gameClient.TimeOffset;
        timerWidget.Init(TimerWidget.TimerMode.CountDown, millis, time, TimerWidget.ProgressDirection.Right);
	}
	
	public void UpdatePlayerTurn(int playerTurn, int nextMove) {
		// Turn 0 is player 1, any other value player 2; the other panel gets the opposite move,
		// with 1 and 2 swapped.
		WidgetGamePlayer activePlayer = playerTurn == 0 ? player1 : player2;
		WidgetGamePlayer inactivePlayer = playerTurn == 0 ? player2 : player1;

		activePlayer.SetMove(nextMove);
		inactivePlayer.SetMove(nextMove == 1 ? 2 : 1);

		activePlayer.Enable(true);
		inactivePlayer.Enable(false);
	}

	public void StopAllPlayerCounters() {
		timerWidget.Running = false;
	}

    public void MarkPlayerAway(int player, bool away)
    {
        var currentPlayer = (player == 0 ? player1 : player2);
        currentPlayer.MarkUserAway(away);
    }

    public Vector2 GetPlayerBoxPosition(int player)
    {
        var currentPlayer = (player == 0 ? player1 : player2);
        return currentPlayer.transform.position;
    }
}
