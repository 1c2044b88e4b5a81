/*
 * Lets the player report the current lobby chat. Init copies every queued chat message into a log
 * label, records each distinct sender, sizes the scroll zone to the copied text and wires the
 * buttons. The Yes handler checks the typed reason, appends a sender roster to the log and sends
 * both through the game client. OnUpdate refreshes the character counter every frame from labels
 * that Init looks up.
 */
using System.Collections.Generic;
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;

public class PopupReportChat : Popup {

	/// <summary>
	/// Upper bound on the typed reason: 180 characters pass, 181 open the too-long error, and the
	/// counter uses this value as its denominator.
	/// </summary>
	private const int MaxMessageLength = 180;

	private tk2dTextMesh chatBoxText;
	private tk2dTextMesh userMessage;
	private ScrollZone scrollZone;
	private tk2dTextMesh maxChars;

	public PopupReportChat () {
	}

	public void Init () {

		chatBoxText = GetChildLabel("LabelMessages");
		userMessage = GetChildLabel("LabelUserMessage");
		maxChars = GetChildLabel("LabelMaxCharacters");

		Button buttonClose = GetChildButton("ButtonClose");
		if (buttonClose) {
			buttonClose.OnTouched = delegate(Button x) {
				Close();
			};
		}
		Button buttonNo = GetChildButton("ButtonNo");
		if (buttonNo) {
			buttonNo.OnTouched = delegate(Button x) {
				Close();
			};
		}

		// Copy the chat log and collect the participants
		WidgetChat chat = FindObjectOfType<WidgetChat>();
		// These are parallel lists where index i holds a sender's ID and the name seen at their
		// first message, so senders 1, 2, then 1 again give IDs [1,2].
		List<long> conversationUserIds = new List<long>();
		List<string> conversationUserNames = new List<string>();
		if (chat) {
			foreach (WidgetChat.LoggedChatMessage message in chat.queuedMessages) {
				chatBoxText.text += message.SenderName + ":" + message.Message + "\n";
				if (!conversationUserIds.Contains(message.SenderID)) {
					conversationUserIds.Add(message.SenderID);
					conversationUserNames.Add(message.SenderName);
				}
			}
		}

		// This must run after the log is filled, because the scroll limits are measured from the
		// copied text.
		InitScroll();

		Button buttonYes = GetChildButton("ButtonYes");
		if (buttonYes) {
			buttonYes.OnTouched = delegate(Button x) {
				if (userMessage.text.Length > 0) {
					if (userMessage.text.Length > MaxMessageLength) {
						OpenPopup<PopupError>(delegate(PopupError p) {
							p.SetText(Locales.Instance.Get("PopupReportChat.messageTooLarge"));
							p.SetFeedback(PopupError.FeedbackType.Neutral);
						});
					}
					else {
						// The roster is added only once the length check passes, so a rejected
						// reason leaves the log unchanged, and each participant becomes one
						// "Name=ID" line in the sent report.
						chatBoxText.text += "\n----------------------------\n\n";
						for (int i = 0; i < conversationUserIds.Count; i++) {
							chatBoxText.text += conversationUserNames[i] + "=" + conversationUserIds[i] + "\n";
						}
						gameClient.SendLobbyReport(userMessage.text, chatBoxText.text);
						OpenPopup<PopupError>(delegate(PopupError p) {
							p.SetText(Locales.Instance.Get("PopupReportChat.success"));
							p.SetFeedback(PopupError.FeedbackType.Ok);
						});
						Close();
					}
				}
				else {
					OpenPopup<PopupError>(delegate(PopupError p) {
						p.SetText(Locales.Instance.Get("PopupReportChat.messageEmpty"));
						p.SetFeedback(PopupError.FeedbackType.Neutral);
					});
				}
			};
		}
	}

	public override void IntroTween () {
		transform.position = new Vector3(0f, -1000f, 0f);
		// The popup starts 1000 units below and springs to the origin over one second.
		NodeActionMoveTo moveIn = new NodeActionMoveTo(1f, Vector2.zero, false, new Interpolator.ElasticOut(0.6f));
		RunAction(moveIn, null);
	}

	public override void OutroTween () {
		NodeActionMoveTo moveOut = new NodeActionMoveTo(0.5f, new Vector2(0f, -1000f), false, new Interpolator.ElasticIn(0.6f));
		NodeActionInvoke destroy = new NodeActionInvoke(delegate {
			Destroy(gameObject);
		});
		// The sequence delays destruction until the half-second slide down has finished.
		RunAction(new NodeActionSequence(new NodeAction[] { moveOut, destroy }), null);
	}

	private void InitScroll () {
		scrollZone = GetChildWidget<ScrollZone>("ScrollZone");
		scrollZone.OnScrolled += OnScrollVertical;

		float textHeight = chatBoxText.GetEstimatedMeshBoundsForString(chatBoxText.text).size.y;
		float boxHeight = GetChildGameObject("ChatBox").GetBounds().size.y;

		scrollZone.UseMaxBounds = true;
		// With 300 units of text in a 200-unit box, the upper Y limit becomes 100, the overflow.
		// Shorter text pins both limits at zero and removes the spring.
		if (textHeight < boxHeight) {
			// Everything fits, no scrolling
			scrollZone.ScrollLimitsY.x = 0f;
			scrollZone.ScrollLimitsY.y = 0f;
			scrollZone.ScrollLimitsSpringDistance = Vector2.zero;
		}
		else {
			scrollZone.ScrollLimitsY.x = 0f;
			scrollZone.ScrollLimitsY.y = textHeight - boxHeight;
			scrollZone.ScrollLimitsSpringDistance = new Vector2(0f, 5f);
		}
		scrollZone.ScrollPosition = scrollZone.InitialPosition;
	}

	private void OnScrollVertical (ScrollZone scroll) {
		Vector3 position = scrollZone.transform.localPosition;
		// Only Y follows the scroll; the zone keeps its own X and Z.
		position.y = scroll.ScrollPosition.y;
		scrollZone.transform.localPosition = position;
	}

	protected override void OnUpdate () {
		base.OnUpdate();
		maxChars.text = userMessage.text.Length + "/" + MaxMessageLength;
	}
}
