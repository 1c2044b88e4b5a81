/*
 * Shows a popup over the game camera while the player's manual absence is active, and clears that
 * state on the way out. On awake it sets the scene's ManualAbsentActive flag and wires the ready
 * button to Dismiss. Dismiss asks the server to turn manual absence off, clears the scene flag and
 * closes the popup. OnDie calls Dismiss only if it has not run yet, which the dismissed field
 * records. The intro and outro tweens animate the robot and the button from and to hidden
 * positions, and the outro then destroys the object.
 */
using UnityEngine;
using TaldaRio;
using static TaldaRio.Interpolator;
using TaldaRio.Extensions;

public class PopupManualAbsent : Popup
{
	private Transform robot;
	private Transform button;
	private bool dismissed;

	public override void PreInit()
	{
		base.PreInit();
		// Set in PreInit, before awake runs, so the popup is placed above the others from the
		// start.
		this.AlwaysOnTop = true;
	}
	
	protected override void OnAwake()
	{
		base.OnAwake();
		
		robot = GetChildTransform("Robot");
		button = GetChildTransform("ButtonReady");
        button.GetComponent<Button>().OnTouched = (Button btn) => {
			Dismiss();
		};
		
		var gameScene = CurrentScene as GameScene;
		// The flag is only touched when the current scene is a GameScene, so in any other scene
		// this popup changes no scene state.
		if(gameScene != null) gameScene.ManualAbsentActive = true;
	}
	
    protected override void OnStart()
    {
        base.OnStart();
		UpdateAnchorCameras();
    }
	
	/// <summary>
	/// Dying runs Dismiss when no button press did, so the server and the scene flag are cleared
	/// even when the popup is removed without a button press.
	/// </summary>
	protected override void OnDie()
	{
		base.OnDie();
		if (!dismissed)
			Dismiss();
	}
	
	private void UpdateAnchorCameras()
	{
		// Both anchors are re-pointed at the object named "GameCamera", so the anchored children
		// follow the game camera rather than whatever camera the prefab held.
		tk2dCameraAnchor cameraAnchorCenter	= transform.FindChild("AnchorMiddleCenter").GetComponent<tk2dCameraAnchor>();
		tk2dCameraAnchor cameraAnchorLeft	= transform.FindChild("AnchorLowerLeft").GetComponent<tk2dCameraAnchor>();
        Camera cameraGame					= GameObject.Find("GameCamera").GetComponent<Camera>();

        cameraAnchorCenter.AnchorCamera = cameraGame;
        cameraAnchorLeft.AnchorCamera = cameraGame;
	}
	
	public void Dismiss()
	{
		// Set first so that the OnDie which follows Close does not call Dismiss a second time and
		// send a second request.
		dismissed = true;
		PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Client.RequestManualAbsent(false);
		
		var gameScene = CurrentScene as GameScene;
		if(gameScene != null) gameScene.ManualAbsentActive = false;
		
		Close();
	}
	
    public override void IntroTween()
	{
		// The robot's current local position is taken as the end point before it is moved to y =
		// -800, so it springs back from below to where the prefab placed it.
		var robotPos = robot.localPosition;
		var nMove = new NodeActionMoveTo(0.5f, robotPos, false, new ElasticOut(2));
		robot.localPosition = new Vector3(robotPos.x, -800.0f, robotPos.z);
		robot.GetOrAddComponent<Node>().RunAction(nMove);
		
		// The button's authored scale is kept as the target, then the button is shrunk to zero so
		// the elastic tween grows it back to that scale.
		var btnScale = button.localScale;
		var nScale = new NodeActionScaleTo(0.5f, btnScale.x, btnScale.y);
		nScale.Interpolator = new ElasticOut(0.6f);
		button.localScale = Vector2.zero;
		button.GetOrAddComponent<Node>().RunAction(nScale);
	}
	
	public override void OutroTween()
	{ 
		var robotPos = robot.localPosition;
		// The robot drops back to y = -800 with an accelerating curve while the button shrinks
		// with ElasticIn, and both tweens last 0.5 s.
		var nMove = new NodeActionMoveTo(0.5f, new Vector3(robotPos.x, -800.0f, robotPos.z), false);
		nMove.Interpolator = Interpolator.Exp10In;
		robot.GetOrAddComponent<Node>().RunAction(nMove);
		
		var nScale = new NodeActionScaleTo(0.5f, 0.0f, 0.0f);
		nScale.Interpolator = new ElasticIn(1);
		button.GetOrAddComponent<Node>().RunAction(nScale);

		// The 0.45 s delay lets the 0.5 s tweens nearly finish before OnPreDestroy is raised and
		// the GameObject is destroyed, in that order.
		NodeAction nDelay = new NodeActionDelay(0.45f);
		NodeAction nPreDestroy = new NodeActionInvoke (() => {
			if (OnPreDestroy != null) OnPreDestroy(this);
		});
		NodeAction nDestroy = new NodeActionInvoke (() => { Destroy (this.gameObject); 
		});
		NodeActionSequence seq = new NodeActionSequence(nDelay, nPreDestroy, nDestroy);

		// If the sequence cannot be started, the same two steps run at once, so listeners still
		// get OnPreDestroy before the object goes away.
		if (!RunAction(seq))
		{
			Debug.LogWarning(string.Format("Popup {0} failed to play outro so we will just destroy it.", this.name));
			if (OnPreDestroy != null) OnPreDestroy(this);
			Destroy(this.gameObject);
		}
	}
}
