/*
 * Asks whether to leave the game. No closes the popup; Yes asks the game client to exit the room,
 * passing gameStopped through.
 */
using System.Diagnostics.CodeAnalysis;
using TaldaRio;
using UnityEngine;

[SuppressMessage("Gendarme.Rules.Correctness", "CheckParametersNullityInVisibleMethodsRule",
    Justification = "FxCop equivalent warning")]
[SuppressMessage("Gendarme.Rules.Correctness", "EnsureLocalDisposalRule", Justification = "FxCop equivalent warning")]
public class PopupExitGame : Popup
{
	public PopupExitGame()
	{
	}

    public virtual void Init(bool gameStopped)
    {
        // Handlers are assigned, not added, so calling Init again replaces them instead of
        // stacking.
        this.GetChildButton("ButtonNo").OnTouched = delegate { Close(); };

        this.GetChildButton("ButtonYes").OnTouched = delegate { this.gameClient.RequestExitRoom(gameStopped); };
    }
}
