/*
 * Declares the delegates the rival-choice buttons share, so a press on one button can move every
 * button together.
 */
using TaldaRio;
using UnityEngine;

public class NumbiesChooseRivalButtonGroup : Node {

	public OnButtonPressedDelegate OnButtonPressed;
	
	public delegate void OnButtonPressedDelegate(Vector2 pos,bool direction);
	public ChangeDirectionDelegate OnChangeDirection;
	
	public delegate void ChangeDirectionDelegate(bool direction);
	
}
