namespace TaldaRio
{
	using UnityEngine;

	/// <summary>
	/// A Button that can be checked or unchecked.
	/// </summary>
	public class CheckBox : Button
	{
		

		/// <summary>
		/// Gets the name of the checked sprite.
		/// </summary>
		/// <value>The name of the sprite checked.</value>
		protected string spriteChecked;

		/// <summary>
		/// Gets a value indicating whether this <see cref="TaldaRio.CheckBox"/> is checked.
		/// </summary>
		/// <value><c>true</c> if checked; otherwise, <c>false</c>.</value>
		public bool Checked { get; protected set;}

		/// <seealso cref="TaldaRio.Button.OnAwake()"/>
		protected override void OnAwake()
		{
			base.OnAwake();

			Checked = false;

			// Built from the normal sprite name, e.g. "sound" gives "sound-checked"; base.OnAwake
			// must run first to set spriteNormal.
			spriteChecked = spriteNormal + "-checked";
		}

		/// <seealso cref="TaldaRio.Button.OnTouchEnded(Vector2)"/>
		public override void OnTouchEnded(Vector2 point)
		{
			if (Selected && !Disabled)
			{
				// toggle check
				this.ToggleChecked();
				base.OnTouchEnded(point);
			}
		}

		/// <seealso cref="TaldaRio.Button.UpdatePreset()"/>
		public override void UpdatePreset()
		{
			ConditionalInitCustomShader();

			// Unchecked uses CurrentPreset, not NormalPreset as in Button.
			ShaderPreset preset = Disabled ? DisabledPreset : (Checked ? SelectedPreset : CurrentPreset);
			if (preset != null)
			{
				customShader.SetPreset(preset);
			}
		}

		/// <seealso cref="TaldaRio.Button.UpdateState()"/>
		public override void UpdateState()
		{
			base.UpdateState();

			// replace sprite if necessary
			if (Checked)
			{
				// Applied after base.UpdateState so the checked sprite replaces the normal one,
				// including when disabled.
				SetSprite(spriteChecked);
			}
		} 

		/// <summary>
		/// Check this instance.
		/// </summary>
		public virtual void Check(bool bAnimate = true)
		{
			this.Checked = true;
			this.UpdateState();
		}

		/// <summary>
		/// Uncheck this instance.
		/// </summary>
		public virtual void Uncheck(bool bAnimate = true)
		{
			this.Checked = false;
			this.UpdateState();
		}

		/// <summary>
		/// Set the specified value and hides/unhides the sprite.
		/// </summary>
		/// <param name="value">
		/// <c>True</c> to check, <c>False</c> to uncheck.
		/// </param>
		public void SetChecked(bool value, bool bAnimate = true)
		{
			if (value)
			{
				Check(bAnimate);
			}
			else
			{
				Uncheck(bAnimate);
			}
		}

		/// <summary>
		/// If the box is checked returns <c>True</c>, otherwise <c>False</c>.
		/// </summary>
		/// <returns>The checked.</returns>
		public bool IsChecked()
		{
			return Checked;
		}

		/// <summary>
		/// Toggles the checked.
		/// </summary>
		public virtual void ToggleChecked()
		{
			this.SetChecked(!Checked);
		}
	}
}
