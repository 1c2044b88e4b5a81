/*
 * Wires the "buttonClose" child to close the popup once the popup starts.
 */
using UnityEngine;
using TaldaRio;

public class PopupRegisterPlayer : Popup {

	protected override void OnStart ()
	{
        base.OnStart();
	    GameObject buttonClose = this.transform.FindChild("buttonClose").gameObject;
	    if (buttonClose != null)
	    {
            Button buttonCloseButton = buttonClose.GetComponent<Button>();
            buttonCloseButton.OnTouched += delegate (Button x) { Close(); };
	    }
	}
	
}
