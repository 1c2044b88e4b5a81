/*
 * Shows the rules with a report button that opens PopupReportChat and closes this popup only when
 * a chat widget with queued messages exists; otherwise it shows an empty-chat error.
 */
using UnityEngine;
using Sfs2X.Entities.Data;
using TaldaRio;
using TaldaRio.Extensions;

public class PopupRules : Popup {
	
	public PopupRules () {
		
	}
	
	public void Init () {
		
		Button buttonClose = GetChildButton("ButtonClose");
		if (buttonClose) {
			buttonClose.OnTouched = delegate(Button x) {
				this.Close();
			};
		}
		Button buttonReport = GetChildButton("ButtonReport");
		// The widget is looked up once in Init, and the handler checks the captured reference at
		// touch time.
		WidgetChat chat = FindObjectOfType<WidgetChat>();
		if (buttonReport) {
			buttonReport.OnTouched = delegate(Button x) {
				if(chat!=null && chat.queuedMessages.Count>0){
					OpenPopup<PopupReportChat>(delegate(PopupReportChat p) {
						p.Init();
					});
					this.Close();
				}
				else{
					OpenPopup<PopupError>(delegate(PopupError p) {
						p.SetText(Locales.Instance.Get("PopupRules.emptyChat"));
						p.SetFeedback(PopupError.FeedbackType.Neutral);
					});
				}
			};
		}
		
		
		
	}
	
	
}
