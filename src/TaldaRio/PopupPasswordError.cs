/*
 * Extends the error popup with a recover button that switches the player from login to password
 * recovery.
 */
using UnityEngine;

namespace TaldaRio
{
	internal class PopupPasswordError : PopupError
	{
		protected override void OnAwake()
		{
			base.OnAwake();
			
			var buttonRecover = GetChildButton("ButtonRecover");
			buttonRecover.OnTouched = (Button _) => {
				
				// An open login popup is closed first, then this popup closes and the recovery
				// popup opens, so only the recovery popup is left.
				if(PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.IsPopupOpen<PopupLogin>())
				{
					PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.ClosePopup<PopupLogin>();
				}
				
				Close();
				OpenPopup<PopupPassRecover>();
			};
		}
	}
}
