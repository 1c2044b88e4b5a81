/*
 * Adds an animated turn countdown label to a player panel. The label and its starting colour are
 * looked up by Init, and again by StartCountdown or StopCountdown while still missing. During a
 * countdown the base OnUpdate calls UpdateTime each frame, which animates only when the
 * whole-second value changes.
 */
using UnityEngine;
using TaldaRio.Extensions;

/// <summary>
///   Extended variant of WidgetPlayerBox, which fita for the game panel with big info (DurakScene)
///   
/// </summary>
public class WidgetTimerPlayerBox : WidgetPlayerBox {
	protected TaldaRio.Label labelTimer;
	protected Color originalLabelTimerColor;
	/// <summary>
	/// -1 never equals a clamped value, so the first UpdateTime always animates.
	/// </summary>
	private int shownSeconds = -1;

	public override void Init(TaldaRio.GameScene currentGameScene) {
		base.Init(currentGameScene);

		InitComponents();
	}

	private void InitComponents() {
		var labelTimerObj = GetChildTransform("LabelTimer");
		// The transform may be absent, and the label is then left null.
		labelTimer 			= labelTimerObj != null ? labelTimerObj.GetComponent<TaldaRio.Label>() : null;
		originalLabelTimerColor = labelTimer != null ? labelTimer.color : Color.cyan;
	}

	protected override void UpdateTime() {
		base.UpdateTime();

		if (labelTimer == null) {
			return;
		}

		var secondsLeft = GetRemainingTurnTime();
		// Negative values, including -1 with no scene, show as 0.
		secondsLeft = secondsLeft < 0 ? 0 : secondsLeft;
		if (secondsLeft == shownSeconds) {
			return;
		}
		shownSeconds = secondsLeft;

		// The text is swapped between a scale-to-zero action and a scale-to-1.1 action, so the new
		// number appears as the label grows back.
		labelTimer.RunAction(
			new TaldaRio.NodeActionSequence(
				new TaldaRio.NodeActionScaleTo(0.25f, 0f, false) {
					Interpolator = new TaldaRio.Interpolator.ElasticIn(1f)
				},
				new TaldaRio.NodeActionInvoke(() => labelTimer.text = secondsLeft.ToStringLocale()),
				new TaldaRio.NodeActionScaleTo(0.45f, 1.1f, false) {
					Interpolator = new TaldaRio.Interpolator.ElasticOut(0.5f)
				}),
			null
		);
	}

	public override void StartCountdown(bool showLabel = true) {
		if (labelTimer == null) {
			InitComponents();
		}

		base.StartCountdown(showLabel);

		if (labelTimer == null) {
			return;
		}

		var secondsLeft = GetRemainingTurnTime();

		// Stopping running actions keeps a pending text swap from overwriting the value set here.
		labelTimer.StopAllActions();
		labelTimer.text = secondsLeft.ToStringLocale();
		labelTimer.color = originalLabelTimerColor;
		labelTimer.gameObject.SetActive(showLabel);
	}

	public override void StopCountdown(bool init = false) {
		base.StopCountdown();

		if (labelTimer == null) {
			InitComponents();
		}

		if (labelTimer == null) {
			return;
		}

		// With init true the label keeps its current visibility.
		if (!init) {
			labelTimer.gameObject.SetActive(false);
		}
	}
}
