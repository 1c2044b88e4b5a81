/*
 * Reports the result of a promotion grant in a popup. On awake the close button is wired to Close.
 * Init writes either a granted or a failed message with the given status into "LabelDesc". When
 * the grant succeeded, it logs each benefit.
 */
using System.Collections.Generic;
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;

public class PopupPSPromo : Popup
{

    protected override void OnAwake()
    {
        base.OnAwake();
        Button buttonClose = GetChildButton("ButtonClose");
        buttonClose.OnTouched = delegate(Button x) { Close(); };
    }

    protected override void OnStart()
    {
        base.OnStart();
    }

    public void Init(bool bGranted, string promoUID, string status, List<Benefit> benefits)
    {
        if (bGranted)
        {
            GetChildLabel("LabelDesc").text = "Item granted: " + status;

            // Benefits are only walked on success. Null entries are skipped, and a null or empty
            // list writes no log lines.
            if (benefits != null && benefits.Count > 0)
            {
                foreach(Benefit curBenefit in benefits)
                {
                    if(curBenefit == null)
                       continue;

                    var curVal = curBenefit.GetValue();

                    switch(curBenefit.Description)
                    {
                        case Benefit.BenefitDesc.LobbyCoins:
                        case Benefit.BenefitDesc.LobbyCredits:
                        case Benefit.BenefitDesc.LobbyItem:
                            // The three lobby benefit kinds only log their value cast to int, and
                            // any other description logs a warning.
                            Debug.Log("Num: " + (int)curVal);
                            break;
                        default:
                            Debug.LogWarning("Benefit description is unkown, inspect log for more details.");
                            break;
                    }
                }
            }
        }
        else
        {
            GetChildLabel("LabelDesc").text = "Failed to grant item: " + status;
        }
        
    }
}
