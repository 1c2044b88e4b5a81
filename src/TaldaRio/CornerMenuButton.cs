/*
 * Button that remembers its owning CornerMenu and has an empty, overridable expand hook.
 */
namespace TaldaRio
{
	using UnityEngine;

	public class CornerMenuButton : Button
	{
		public CornerMenu OwnerMenu { get; private set; }

		public virtual void InitForMenu(CornerMenu owner)
		{
			this.OwnerMenu = owner;
		}

		public virtual void OnCornerMenuExpand(bool expand)
		{
		}
	}
}
