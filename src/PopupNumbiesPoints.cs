/*
 * Pops a score value over the board, flies it to the player and closes, with particles and sounds
 * that match a gain or a loss.
 */
using TaldaRio;
using UnityEngine;

public class PopupNumbiesPoints : Popup
{
	public void Init(int value, float durationAnim, Vector2 playerPosition)
	{
		AnimLabel(value, durationAnim, playerPosition);
		AnimParticle(value);
	}
	
	private void AnimLabel(int value, float durationAnim, Vector2 playerPosition)
	{
		AudioManager.GetInstance().PlaySound("Numbies/Audio/Sounds/appear", -1f, true);
		
		tk2dTextMesh label = GetChildLabel("LabelValue");
		label.text = value.ToString();
		
		Node labelNode = label.GetComponent<Node>();
		
		// The sequence grows the label to scale 6 over 0.5 s and holds it for durationAnim (0.1 s
		// if zero or less). It then shrinks the label to 0 while moving it to playerPosition over
		// 0.3 s, plays the sound and closes.
		NodeActionScaleTo labelPopp = new NodeActionScaleTo(0.5f, 6f);
		labelPopp.Interpolator = Interpolator.Exp10Out;
		
		if(durationAnim <= 0) durationAnim = 0.1f;
		NodeActionDelay delay1 = new NodeActionDelay(durationAnim);
		
		NodeActionScaleTo scaleTo = new NodeActionScaleTo(0.3f, 0f);
		scaleTo.Interpolator = Interpolator.Exp10In;
		NodeActionMoveTo moveTo = new NodeActionMoveTo(0.3f, playerPosition);
		NodeActionSpawn sysnScaleMove = new NodeActionSpawn(scaleTo, moveTo);
		
		NodeActionInvoke playSound = new NodeActionInvoke(() => {
			// Only positive values play winPoints; zero and negative values play losePoints.
			AudioManager.GetInstance().PlaySound("Numbies/Audio/Sounds/" + ((value > 0) ? "winPoints" : "losePoints"), -1f, true);
		});
		
		NodeActionInvoke spawnDestroy = new NodeActionInvoke(() => {
			Close();
		});
		
		NodeActionSequence sequence1Seq = new NodeActionSequence(labelPopp, delay1, sysnScaleMove, playSound, spawnDestroy);
		
		labelNode.RunAction(sequence1Seq);
	}
	
	private void AnimParticle(int value)
	{
		ParticleSystem particle = null;
		// Zero counts as negative here as well.
		if(value > 0)
		{
			particle = GetChildWidget<ParticleSystem>("PositiveNumberParticle");
		}
		else
		{
			particle = GetChildWidget<ParticleSystem>("NegativeNumberParticle");
		}
		
		// Offsets the particle order by the popup's base order so the effect follows this popup's
		// layering.
		particle.GetComponent<ChangeParticleSortingLayer>().OrderInLayer += defaultZ;
		particle.Play();
	}
}
