/*
 * Runs a double-or-nothing roulette in which a physics wheel spins against a flipper and is nudged
 * until the flipper rests on a segment matching the server's result. Player notifications are
 * paused from OnAwake until OnDie. Play spins the wheel and sends the request, HandleResult stores
 * the outcome and enables the check in OnUpdate, and that check stops the wheel and starts ShowWin
 * or ShowLose. Both coroutines end by calling Init again with the prize values from HandleResult.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TaldaRio;

public class PopupDoubleOrNothing : Popup
{
	Rigidbody2D roulette;
	tk2dTextMesh labelPrize;
	tk2dTextMesh labelDouble;
	FlipperWidget flipper;
	bool checkUpdate;
	bool win;
	long prize;
	long nextPrize;
	int attempts = 1;

	Button buttonExit;
	Button buttonClose;
	Button buttonPlay;

	CircleCollider2D flipperCollider;

	public PopupDoubleOrNothing() : base()
	{
	}
	
	protected override void OnAwake ()
	{
		base.OnAwake ();
		roulette = GetChildGameObject("Ruleta").GetComponent<Rigidbody2D>();
		
		labelPrize = GetChildLabel("LabelPrize");
		labelDouble = GetChildLabel("LabelDouble");
		
		flipper = GetChildWidget<FlipperWidget>("Flipper");
		
		flipperCollider = flipper.GetComponent<CircleCollider2D>();
		flipperCollider.enabled = false;

		buttonExit = GetChildButton("ButtonExit");
		buttonPlay = GetChildButton("ButtonPlay");
		buttonClose = GetChildButton("ButtonClose");
		
		buttonExit.gameObject.SetActive(false);

		// Draws the sparks two sorting steps above the wheel.
		GetChildGameObject("Sparks").GetComponent<ParticleSystem>().renderer.sortingOrder = roulette.renderer.sortingOrder + 2;

		gameClient.Player.DisableNotifications();
	}
	
	protected override void OnDie ()
	{
		base.OnDie ();
		gameClient.Player.EnableNotifications(false, true);
	}

	protected override void OnStart ()
	{
		base.OnStart ();
		
		// Closes the popup after 20 s unless Play is pressed, which cancels this.
		Invoke("CloseRoulette", 20f);
	}

	public void Init(long _prize, long _nextPrize)
	{
		flipper.rigidbody2D.mass = 1;
		// Idle kinematic spin at 20 degrees per second; Play raises it to 380 and hands the wheel
		// to physics with the flipper collider on, so it slows by itself.
		roulette.isKinematic = true;
		roulette.angularVelocity = 20;
		
		prize = _prize;
		nextPrize = _nextPrize;
		
		labelPrize.text = prize.ToString();
		labelDouble.text = "+" + nextPrize.ToString();
		
		buttonPlay.OnTouched = delegate (Button _) {
			CancelInvoke("CloseRoulette");
			roulette.angularVelocity = 380f;
			roulette.isKinematic = false;
			flipperCollider.enabled = true;
			// attempts counts plays from 1 and grows by one per press; Close always sends false
			// with 1.
			gameClient.RequestDoubleOrNothingExecute(true, attempts);
			attempts++;
			buttonClose.gameObject.SetActive(false);
			buttonPlay.gameObject.SetActive(false);
		};
		
		buttonClose.OnTouched = delegate (Button _) {
			gameClient.RequestDoubleOrNothingExecute(false, 1);
			Close();
		};
		
		buttonExit.OnTouched = delegate (Button _) {
			Close();
		};
	}
	
	protected override void OnUpdate ()
	{
		base.OnUpdate ();
		
		// Once the wheel is below 15 degrees per second and a result has arrived, a flipper
		// segment matching the result stops the wheel and starts the animation 1.7 s later;
		// otherwise the wheel keeps turning at 8 until a matching segment comes up.
		if(checkUpdate && roulette.angularVelocity < 15) {
			if (win)
			{
				if(flipper.prize.name.Equals("Win")) {
					StopRoulette();
                    StartCoroutine(ShowWin(1.7f));
				}
				else
					roulette.angularVelocity = 8;
			} else if (!win && flipper.prize.name.Equals("Lose")) {				
				StopRoulette();
                StartCoroutine(ShowLose(1.7f));
			} else {
				roulette.angularVelocity = 8;
			}
		}
	}
	
	void StopRoulette () {
		flipper.rigidbody2D.mass = 15;
		roulette.isKinematic = true;
		roulette.angularVelocity = 0;
		// Clearing the flag stops the check in OnUpdate, so the result animation starts only once.
		checkUpdate = false;
	}
	
	public void HandleResult(bool _win, long _prize = 0, long _nextPrize = 0)
	{
		checkUpdate = true;
		win = _win;
		prize = _prize;
		nextPrize = _nextPrize;
	}

	public IEnumerator ShowWin(float delay) {
		yield return new WaitForSeconds(delay);

		GetChildSprite ("Background").SetSprite ("fondo_ganar");
		GetChildSprite ("WinText").gameObject.SetActive(true);
		GetChildSprite ("LoseSkull").gameObject.SetActive(false);


		NodeActionScaleTo scaleIn = new NodeActionScaleTo (1f, 1f);
		scaleIn.Interpolator = new Interpolator.ElasticOut(0.6f);
		GetChildNode ("WinLosePanel").RunAction (scaleIn);

		yield return new WaitForSeconds (1.5f);

		NodeActionScaleTo scaleOut = new NodeActionScaleTo (0.4f, 0f);
		scaleOut.Interpolator = new Interpolator.ElasticIn(0.6f);
		GetChildNode ("WinLosePanel").RunAction (scaleOut);
		scaleOut.OnFinish (delegate (NodeAction a) {
			buttonClose.gameObject.SetActive(true);
			buttonPlay.gameObject.SetActive(true);
			// Restores Play and Close and resets the wheel with the prize values received in
			// HandleResult.
			Init(prize, nextPrize);
		});
	}

	public IEnumerator ShowLose(float delay) {
		yield return new WaitForSeconds(delay);

		GetChildSprite ("Background").SetSprite ("fondo_perder");
		GetChildSprite ("WinText").gameObject.SetActive(false);
		GetChildSprite ("LoseSkull").gameObject.SetActive(true);
		
		NodeActionScaleTo scaleIn = new NodeActionScaleTo (1f, 1f);
		scaleIn.Interpolator = new Interpolator.ElasticOut(0.6f);
		GetChildNode ("WinLosePanel").RunAction (scaleIn);

		// Kicks the skull mouth downward every 0.8 s, starting after 1 s.
		InvokeRepeating ("AnimSkull", 1f, 0.8f);
		
		yield return new WaitForSeconds (2f);
		
		NodeActionScaleTo scaleOut = new NodeActionScaleTo (0.4f, 0f);
		scaleOut.Interpolator = new Interpolator.ElasticIn(0.6f);
		GetChildNode ("WinLosePanel").RunAction (scaleOut);
		scaleOut.OnFinish (delegate (NodeAction a) {
			// After a loss only Exit is shown; Play and Close stay hidden.
			buttonExit.gameObject.SetActive(true);
			Init(prize, nextPrize);
		});
	}

	void AnimSkull() {
		GetChildGameObject("LoseSkullMouth").rigidbody2D.AddForce(new Vector2(0, -3000), ForceMode2D.Impulse);
	}

	void CloseRoulette () {
		Close();
	}
}
