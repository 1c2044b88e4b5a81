/*
 * Shows one player's panel: avatar, points, move direction, an away marker, and a dimmed state
 * with sleep particles when not active. UpdatePlayer loads the avatar once per player id, using a
 * robot sprite for negative ids.
 */
using TaldaRio;
using UnityEngine;

public class WidgetGamePlayer : WidgetContainer
{
	private tk2dTextMesh labelPoints;
	private Avatar avatar;
	private tk2dSprite spriteRowType;
    private ParticleSystem sleep;
    private tk2dSprite spriteAway;
    private tk2dTextMesh labelWaiting;
    private tk2dSprite spriteAvatarRobot;
	private bool hasAvatar;
	private long idPlayer;

	protected override void OnAwake () {
		base.OnAwake();
		
		labelPoints = GetChildLabel("LabelPoints");
		avatar = GetComponent<Avatar>();
		spriteRowType = GetChildSprite("SpriteRowType");
        sleep = GetChildWidget<ParticleSystem>("SleepPlayer");
        spriteAway = GetChildSprite("SpriteAway");
        spriteAway.gameObject.SetActive(false);
        labelWaiting = GetChildLabel("LabelWaiting");
        spriteAvatarRobot = GetChildSprite("SpriteAvatarRobot");
        spriteAvatarRobot.gameObject.SetActive(false);
		
		hasAvatar = false;
	}

	public void UpdatePlayer(long idPlayer) {
		// An id of 0 is ignored, so the waiting label stays until a real id arrives.
		if(idPlayer != 0) {
			// Reloads only when the id changes or no avatar has been set.
			if(this.idPlayer != idPlayer || !hasAvatar) {
			    if (idPlayer > 0)
			    {
			       avatar.InitImage(idPlayer, .555f, .555f, 0f, new Vector2(0.3f, 0f), avatar.renderer.sortingLayerName, avatar.renderer.sortingOrder - 1);
			    }
			    else
			    {
			        spriteAvatarRobot.gameObject.SetActive(true);
			    }

				hasAvatar = true;
				labelWaiting.gameObject.SetActive(false);

				this.idPlayer = idPlayer;
			}
		}
	}

	public void SetMove(int moveType) {
		// Move 1 shows the horizontal sprite; any other value shows the vertical one.
		spriteRowType.SetSprite(moveType == 1 ? "tile-horizontal" : "tile-vertical");
	}

	public void UpdatePoints(long pointsPlayer) {
		labelPoints.text = pointsPlayer.ToString();
    }

    public void Enable(bool enable)
    {
        SetColor(enable == false ? new Color(.4f, .4f, .4f) : Color.white);
        // Inactive players are tinted 0.4 grey and show the sleep particles.
        sleep.gameObject.SetActive(!enable);
    }

    public void MarkUserAway(bool away)
    {
        spriteAway.gameObject.SetActive(away);
    }
}
