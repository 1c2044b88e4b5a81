/*
 * Plays a selecting sound, then animates a pointing hand to a target point and closes.
 */
using UnityEngine;
using TaldaRio;

public class PopupNumbiesHand : Popup
{
	protected override void OnStart ()
	{
		base.OnStart ();
		
		AudioManager.GetInstance().PlaySound ("Numbies/Audio/Sounds/selecting", -1f, true);
	}

	public void Init(Vector2 destiny, float duration)
	{
		NodeAction delay = new NodeActionDelay (0.8f);
		
		// The move gets whatever remains of duration after 1.8 seconds, with a 0.2 second floor.
		// Duration 2.1 gives a 0.3 second move, and duration 1.5 gives 0.2.
		float defectiveDuration = duration - 1.8f;
		if(defectiveDuration <= 0)
		{
			defectiveDuration = 0.2f;
		}
		NodeAction moveTo = new NodeActionMoveTo (defectiveDuration, destiny);
		NodeAction delay2 = new NodeActionDelay (0.3f);
		NodeActionScaleTo st = new NodeActionScaleTo (0.3f, 0.6f);
		
		st.Interpolator = new Interpolator.ElasticOut(0.2f);
		NodeAction destroy = new NodeActionInvoke (() => {
			Close();
		});
		
		NodeActionSequence shootEvent = new NodeActionSequence (delay, moveTo, delay2, st, destroy);
		
		RunAction (shootEvent);
	}
	
	/// <summary>
	/// Left empty so the hand appears without a dim background.
	/// </summary>
	protected override void AddDim() {}
}
