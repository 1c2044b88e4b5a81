using System;
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;

/// <summary>
/// Actually base container class, which defines set of methods fo child player towers
/// wich are divided onto two basic child containers: WidgetSmallPlayerBox and WidgetBigPlayerBox
///
/// Every real game scene implements own child of the WidgetPlayerBox class (e.g. WidgetNardyPlayerBox)
/// </summary>
public class WidgetPlayerBox : WidgetContainer {
	public GameScene 	gameScene;
	public int 			PlayerPosition;
	public int			TablePosition;
	public UserVariables UserVars { get; private set; }
	private bool 		timerActive;
	public bool			PairsGame;
	public int			OrderInLayer;

	public virtual void Init(GameScene currentGameScene) {
		gameScene = currentGameScene;
		timerActive = false;
		// Init resets the countdown and replaces user data with a fresh object, so it must run
		// before use.
		UserVars = new UserVariables(0);
	}

	protected override void OnUpdate ()
	{
		base.OnUpdate ();

		if (timerActive) {
			UpdateTime();
		}	
	}

	protected virtual void UpdateTime() {
	}

	protected int GetRemainingTurnTime() {
		// Whole seconds left, so 75000 ms shows 75. Returns -1 with no scene.
		return gameScene != null ? (int)TimeSpan.FromMilliseconds(gameScene.turnTimeProgressLeft).TotalSeconds : -1;
	}

	public virtual void UpdateUserVariables(UserVariables userVariables, bool pairs, int order = -1) {
		UserVars 	= userVariables;
		PairsGame 	= pairs;
		OrderInLayer = order;
	}

	public virtual void StartCountdown(bool showLabel = true) {
		timerActive = true;
	}

	public virtual void StopCountdown(bool init = false) {
		timerActive = false;
	}

	public override string ToString() {
		return string.Format("PlayerPosition: {0}, TablePosition: {1}, TimerActive: {2}, UserVars:\n\t {3}", this.PlayerPosition, this.TablePosition, timerActive, this.UserVars);
	}

	public virtual void ClearGameState() {

	}
}
