/*
 * A reusable dialog with a title, a description and up to three buttons, each of which just closes
 * it. Init fills in the texts and can relabel accept and cancel from locale keys; ShowButtons then
 * picks which buttons appear.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using TaldaRio;
using UnityEngine;

[SuppressMessage("Gendarme.Rules.Correctness", "CheckParametersNullityInVisibleMethodsRule", Justification = "FxCop equivalent warning")]
[SuppressMessage("Gendarme.Rules.Correctness", "EnsureLocalDisposalRule", Justification = "FxCop equivalent warning")]
public class PopupGeneric : Popup
{
    public enum ResultCode
    {
        Accept, Cancel, Close
    }

    public Button buttonClose, buttonAccept, buttonCancel;

    public PopupGeneric()
    {
    }

    protected override void OnAwake()
    {
        base.OnAwake();

        this.Closable = false;
        this.buttonClose = this.GetChildButton("ButtonClose");
        this.buttonClose.OnTouched += (delegate
        {
            this.Close();
        });
        this.buttonAccept = this.GetChildButton("ButtonAccept");
        this.buttonAccept.OnTouched += (delegate
        {
            this.Close();
        });
        this.buttonCancel = this.GetChildButton("ButtonCancel");
        this.buttonCancel.OnTouched += (delegate
        {
            this.Close();
        });
    }

    public void Init(string title, string desc, int numButtons,
        string acceptKey = null, string cancelKey = null)
    {
        this.GetChildLabel("LabelTitle").text = title;
        this.GetChildLabel("LabelDesc").text = desc;

        // A null or empty key leaves the prefab's label and its LocalizedLabel as they are.
        // Otherwise the label gets the localized text, and any LocalizedLabel component on it is
        // destroyed.
        if (!String.IsNullOrEmpty(acceptKey))
        {
            tk2dTextMesh labelAccept = this.buttonAccept.GetChildLabel("LabelAccept");
            labelAccept.text = Locales.GetInstance().Get(acceptKey);
            LocalizedLabel labelLocalized = labelAccept.GetComponent < LocalizedLabel>();
            if (labelLocalized != null)
            {
                Utils.Destroy(labelLocalized);
            }
        }

        if (!String.IsNullOrEmpty(cancelKey))
        {
            tk2dTextMesh labelCancel = this.buttonCancel.GetChildLabel("LabelCancel");
            labelCancel.text = Locales.GetInstance().Get(cancelKey);
            LocalizedLabel labelLocalized = labelCancel.GetComponent<LocalizedLabel>();
            if (labelLocalized != null)
            {
                Utils.Destroy(labelLocalized);
            }
        }

        this.ShowButtons(numButtons);
    }

    void ShowButtons(int numButtons)
    {
        // Number of buttons to show
        // 1 - Ok / 2 - Confirm options

        this.buttonClose.gameObject.SetActive(numButtons >= 0);
        // Close and accept show for any count of 0 or more. So 1 gives close plus accept, 2 also
        // shows cancel, and a negative count hides all three.
        this.buttonAccept.gameObject.SetActive(numButtons >= 0);
        this.buttonCancel.gameObject.SetActive(numButtons > 1);

        if (numButtons > 1)
        {
            // Set position of accept button on virtual position
            GameObject virtualPos = GameObject.Find("VirtualButtonAcceptPosition");
            // Moves accept to the local position of the object named VirtualButtonAcceptPosition,
            // which GameObject.Find looks up by name across the loaded scene.
            this.buttonAccept.transform.localPosition = virtualPos.transform.localPosition;
        }
    }
}
