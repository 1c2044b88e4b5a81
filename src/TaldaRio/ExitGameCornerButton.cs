/*
 * Corner menu option that, after the base touch handling, passes the tap to the scene's
 * back-button handling.
 */
using UnityEngine;

namespace TaldaRio
{
    public class ExitGameCornerButton : CornerMenuButton
    {
		protected override void NotifyTouched()
		{
			base.NotifyTouched();
			if (this.CurrentScene != null)
			{	
				this.CurrentScene.OnBackButtonPressed();		
			}
		}
	}
}
