using TaldaRio;
using UnityEngine;

/// <summary>
/// Popup displayed briefly at the start of a turn.
/// Shows both player icons, sets the movement type, and plays the turn sound.
/// </summary>
public class PopupNumbiesChangeTurn : Popup
{
	Avatar avatarSmall;
	Avatar avatarBig;
    tk2dSprite rowTypePlayer1;
    tk2dSprite rowTypePlayer2;

	/// <summary>
	/// Configures avatars, movement type icons, plays the turn sound, and auto-closes after the time.
	/// </summary>
	public void InitPopup(long playerTurnId, long secondPlayerId, int moveType, float duration)
	{
		avatarBig = GetChildAvatar("AvatarBig");
		rowTypePlayer1 = GetChildSprite("RowTypePlayer1");

		avatarSmall = GetChildAvatar("AvatarSmall");
		rowTypePlayer2 = GetChildSprite("RowTypePlayer2");

		var spriteAvatarWaitingPlayer1 = GetChildSprite("SpriteAvatarWaitingPlayer1");
		spriteAvatarWaitingPlayer1.gameObject.SetActive(false);
		var spriteAvatarRobotPlayer1 = GetChildSprite("SpriteAvatarRobotPlayer1");
		spriteAvatarRobotPlayer1.gameObject.SetActive(false);
		// An id of 0 shows the waiting icon, a negative id shows the robot icon, and any other id
		// loads that player's avatar image.
		if (playerTurnId == 0) {
			spriteAvatarWaitingPlayer1.gameObject.SetActive(true);
		} else if (playerTurnId < 0) {
			spriteAvatarRobotPlayer1.gameObject.SetActive(true);
		} else {
			avatarBig.InitImage(playerTurnId, 1.1f, 1.1f, 0f, new UnityEngine.Vector2(5, 5), "Game popups", avatarBig.gameObject.GetComponent<tk2dSprite>().SortingOrder - 1);
		}

		var spriteAvatarWaitingPlayer2 = GetChildSprite("SpriteAvatarWaitingPlayer2");
		spriteAvatarWaitingPlayer2.gameObject.SetActive(false);
		var spriteAvatarRobotPlayer2 = GetChildSprite("SpriteAvatarRobotPlayer2");
		spriteAvatarRobotPlayer2.gameObject.SetActive(false);
		// The second player follows the same rule: 0 waits, negative is the bot, positive is a
		// real player.
		if (secondPlayerId == 0) {
			spriteAvatarWaitingPlayer2.gameObject.SetActive(true);
		} else if (secondPlayerId < 0) {
			spriteAvatarRobotPlayer2.gameObject.SetActive(true);
		} else {
			avatarSmall.InitImage(secondPlayerId, 0.32f, 0.32f, 0f, new UnityEngine.Vector2(1f, 1f), "Game popups", avatarSmall.gameObject.GetComponent<tk2dSprite>().SortingOrder - 1);
		}

		SetMove(moveType);

		// The sound depends only on whether the current user is the one whose turn it is; the
		// bot's id of -1 always plays the opponent sound.
		PersistentSingleton<AudioManager, ShowInHierarchy>.GetInstance().PlaySound(GetTurnSound(playerTurnId), -1, true);

		// Closes at 90% of the duration, e.g. 0.9 seconds for 1, before the caller moves on.
		Invoke ("Close", duration * 0.9f);
	}

	/// <summary>
	/// Sets the corresponding icons for each player.
	/// </summary>
	private void SetMove(int moveType)
	{
		// The two icons always show opposite directions: move type 1 puts horizontal on the first
		// player and vertical on the second, and any other value swaps them.
		rowTypePlayer1.SetSprite(moveType == 1 ? "tile-horizontal" : "tile-vertical");
		rowTypePlayer2.SetSprite(moveType == 1 ? "tile-vertical" : "tile-horizontal");
	}

	/// <summary>
	/// Returns the audio path for the turn sound depending on whose turn it is.
	/// </summary>
	private string GetTurnSound(long playerTurnId)
	{
		return "Numbies/Audio/Sounds/" + (gameClient.GetPlayerTalsavikId() != playerTurnId ? "changeTurnOppo" : "changeTurnMe");
	}
}
