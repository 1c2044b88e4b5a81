namespace TaldaRio
{
	using System;
	using UnityEngine;
	using TaldaRio.Extensions;

	/// <summary>
	/// Button that manipulates tk2dSprite and tk2dFont components.
	/// </summary>
	public class Button : Widget
	{
		/// <summary>
		/// Delegate for touch button begin events.
		/// </summary>
		public delegate void OnBeginTouchDelegate(Button button);
		/// <summary>
		/// Delegate for touch button events.
		/// </summary>
		public delegate void OnTouchedDelegate(Button button);

		/// <summary>
		/// The time to block input.
		/// </summary>
		public float BlockTime = 1.0f;

		public static string ClickSoundPath = "Common/Audio/btn-click";
		public AnimationClip pressedAnimation;
		public AnimationClip releasedAnimation;
		public AnimationClip stationaryAnimation;
		public AnimationClip awakeAnimation;
		public GameObject particlePrefab;
		private GameObject particleToEmit;
		private Animation anim = null;

		public OnBeginTouchDelegate OnBeginTouch;
		public OnTouchedDelegate OnTouched;

		/// <summary>
		/// <c>True</c> to block input when this button is touched.
		/// </summary>
		public bool BlockInput;

		/// <summary>
		/// Whether to scale this button when touched.
		/// </summary>
		public bool ScaleOnTouch = true;

		/// <summary>
		/// The initial lable position.
		/// </summary>
		private Vector3 initialLablePosition;

		/// <summary>
		/// Gets the current sprite.
		/// </summary>
		/// <value>The current sprite.</value>
		public tk2dBaseSprite CurrentSprite { get; protected set; }
		/// <summary>
		/// Gets the button label.
		/// </summary>
		/// <value>The button label.</value>
		public tk2dTextMesh ButtonLabel { get; protected set; }
		/// <summary>
		/// Gets the price panel.
		/// </summary>
		/// <value>The price panel.</value>
		public Transform PricePanel { get; private set; }
		/// <summary>
		/// Gets the price sprite.
		/// </summary>
		/// <value>The price sprite.</value>
		public tk2dSprite PriceSprite { get; protected set; }
		/// <summary>
		/// Gets the price label.
		/// </summary>
		/// <value>The price label.</value>
		public tk2dTextMesh PriceLabel { get; protected set; }

		/// <summary>
		/// Gets a value indicating whether this Button has a price.
		/// </summary>
		/// <value><c>true</c> if this Button has price; otherwise, <c>false</c>.</value>
		public bool HasPrice { get; protected set; }

		/// <summary>
		/// Gets a value indicating whether this Button is selected.
		/// </summary>
		/// <value><c>true</c> if this Button is selected; otherwise, <c>false</c>.</value>
		public bool Selected { get; protected set; }
		/// <summary>
		/// Gets a value indicating whether this Button is disabled.
		/// </summary>
		/// <value><c>true</c> if this Button is disabled; otherwise, <c>false</c>.</value>
		public bool Disabled { get; protected set; }



		/// <summary>
		/// Gets or sets the name of the normal sprite.
		/// </summary>
		/// <value>The name of the sprite normal.</value>
		protected string spriteNormal;
		/// <summary>
		/// Gets or sets the name of the disabled sprite.
		/// </summary>
		/// <value>The name of the sprite disabled.</value>
		protected string spriteDisabled;

		/// <summary>
		/// Whether to use predefined shader preset for this button.
		/// </summary>
		public bool UsePreset;
		/// <summary>
		/// The custom shader component.
		/// </summary>
		protected CustomShader customShader;
		/// <summary>
		/// The current preset.
		/// </summary>
		public ShaderPreset CurrentPreset;
		/// <summary>
		/// The normal preset.
		/// </summary>
		public ShaderPreset NormalPreset;
		/// <summary>
		/// The disabled preset.
		/// </summary>
		public ShaderPreset DisabledPreset;
		/// <summary>
		/// The selected preset.
		/// </summary>
		public ShaderPreset SelectedPreset;
		/// <summary>
		/// The extra preset.
		/// </summary>
		public ShaderPreset ExtraPreset;

		private tk2dSpriteCollectionData collection;

		/// <seealso cref="TaldaRio.Widget.OnAwake()"/>
		protected override void OnAwake()
		{
			base.OnAwake();

			// Runs before the sprite lookups so customShader exists when OnStart calls
			// UpdateState.
			ConditionalInitCustomShader();

			Selected = false;
			Disabled = false;

			// Get sprite & label components
			CurrentSprite = gameObject.GetComponent<tk2dBaseSprite>();
			// Sprite and label must be fetched before UpdateSpriteCollection and ShowPrice, which
			// read CurrentSprite and ButtonLabel.
			ButtonLabel = GetChildLabel("Label");


			// The label's editor position is kept so ShowPrice can restore it; with no price shown
			// the label is centred at zero instead.
			initialLablePosition = ButtonLabel != null ? ButtonLabel.transform.localPosition : Vector3.zero;
			PricePanel = GetChildTransform("PricePanel");
			if (PricePanel != null)
			{
				PriceSprite = GetChildWidget<tk2dSprite>("SpritePrice", PricePanel);
				PriceLabel = GetChildWidget<tk2dTextMesh>("LabelPrice", PricePanel);
			}

			UpdateSpriteCollection();
			SetAnimations();
			SetParticle();
		}

		private void UpdateSpriteCollection()
		{
			if (CurrentSprite != null)
			{
				if (CurrentSprite.CurrentSprite != null)
				{
					spriteNormal = CurrentSprite.CurrentSprite.name;
				}

				// The disabled sprite name is derived by suffix, e.g. "play" gives
				// "play-disabled"; SetSprite falls back to the normal sprite when that name is
				// absent from the collection.
				spriteDisabled = spriteNormal + "-disabled";
				collection = CurrentSprite.Collection;
			}
		}

		/// <seealso cref="TaldaRio.Widget.OnStart()"/>
		protected override void OnStart()
		{
			base.OnStart();

			// Called in OnStart rather than OnAwake so Disable or UpdateSprite calls made by other
			// scripts' Awake are reflected in the first sprite and preset.
			UpdateState();

			if (anim != null &&
				awakeAnimation != null)
			{
				PlayAnimation(awakeAnimation);
			}
		}

		protected void ConditionalInitCustomShader()
		{
			if (UsePreset)
			{
				// Only created when UsePreset is set; UpdatePreset calls this first so
				// customShader is never null when a preset is applied.
				customShader = this.GetOrAddComponent<CustomShader>();
				if (DisabledPreset == null)
				{
					// LoadAssetAtPath only resolves in the editor, so in a player build
					// DisabledPreset stays null unless assigned in the inspector.
					DisabledPreset = Resources.LoadAssetAtPath("Assets/TaldaRio/Presets/Buttons/DisabledRound.asset", typeof(ShaderPreset)) as ShaderPreset;
				}
			}
		}

		private void SetAnimations()
		{
			if (pressedAnimation != null ||
				releasedAnimation != null ||
				stationaryAnimation != null ||
				awakeAnimation != null)
			{
				// The Animation component exists only if at least one clip is assigned;
				// PlayAnimation and the ScaleDown callback dereference anim, so they rely on this
				// guard.
				anim = gameObject.GetOrAddComponent<Animation>();
				anim.playAutomatically = false;
			}

			if (pressedAnimation != null)
			{
				anim.AddClip(pressedAnimation, pressedAnimation.name);
			}

			if (stationaryAnimation != null)
			{
				anim.AddClip(stationaryAnimation, stationaryAnimation.name);
			}

			if (releasedAnimation != null)
			{
				anim.AddClip(releasedAnimation, releasedAnimation.name);
			}

			if (awakeAnimation != null)
			{
				anim.AddClip(awakeAnimation, awakeAnimation.name);
			}
		}

		private void SetParticle()
		{
			if (particlePrefab != null)
			{
				//get particle instance
				particleToEmit = Instantiate(particlePrefab, transform.localPosition, Quaternion.identity) as GameObject;
				particleToEmit.transform.SetParent(transform);
				// Setting world position and then local position leaves the particle at the
				// button's origin regardless of where Instantiate placed it.
				particleToEmit.transform.position = Vector3.zero;
				particleToEmit.transform.localPosition = Vector3.zero;

				// set sorting layer/order
				var renderer = particleToEmit.GetComponent<ParticleSystem>().renderer;
				renderer.sortingLayerName = this.GetSortingLayer();
				// One order above the button so the burst draws over its sprite on the same
				// sorting layer.
				renderer.sortingOrder = this.GetSortingOrder() + 1;

				// Kept inactive until a touch ends; reactivating it on release restarts the
				// effect.
				particleToEmit.SetActive(false);
			}
		}

		/// <summary>
		/// Plays the animation.
		/// </summary>
		/// <param name="clip">Clip.</param>
		private void PlayAnimation(AnimationClip clip)
		{
			if (clip != null)
			{
				anim.Stop();
				anim.Play(clip.name, AnimationPlayMode.Mix);

				// A stationary clip is queued to loop after the press clip finishes, holding the
				// pressed look.
				if (clip == pressedAnimation && stationaryAnimation != null)
				{
					anim.PlayQueued(stationaryAnimation.name);
				}
			}
		}

		/// <seealso cref="TaldaRio.Widget.ContainsPoint(Vector2)"/>
		public override bool ContainsPoint(Vector2 point)
		{
			// Disabled buttons report no hit, so they never receive touch events at all.
			return !Disabled && base.ContainsPoint(point);
		}

		/// <seealso cref="TaldaRio.Widget.OnTouchBegan(Vector2)"/>
		public override void OnTouchBegan(Vector2 point)
		{
			// Selected guards against a second began event for the same press re-triggering
			// animation and callbacks.
			if (!Selected && !Disabled)
			{
				base.OnTouchBegan(point);

				if (pressedAnimation != null)
				{
					// play the pressed animation
					PlayAnimation(pressedAnimation);
				}
				else
				{
					// ScaleUp checks pressedAnimation again, so here it only ever takes the
					// ScaleOnTouch branch.
					ScaleUp();
				}

				if (particleToEmit != null)
				{
					// Hides any effect still running from the previous release so the next release
					// restarts it.
					particleToEmit.SetActive(false);
				}

				Selected = true;

				if (OnBeginTouch != null)
				{
					OnBeginTouch(this);
				}
			}
		}

		/// <seealso cref="TaldaRio.Widget.OnTouchMoved(Vector2)"/>
		public override void OnTouchMoved(Vector2 point)
		{
			if (Selected && !Disabled)
			{
				base.OnTouchMoved(point);

				// A move cancels the press: the button shrinks back and Selected is cleared, so
				// the following touch end does nothing.
				ScaleDown();

				Selected = false;
			}
		}

		protected virtual void NotifyTouched()
		{
			if (OnTouched != null)
			{
				OnTouched(this);
			}
		}

		protected virtual bool CanTouchEnded()
		{
			return Selected && !Disabled;
		}

		/// <seealso cref="TaldaRio.Widget.OnTouchEnded(Vector2)"/>
		public override void OnTouchEnded(Vector2 point)
		{
			// Subclasses override CanTouchEnded to widen or narrow when a release counts as a
			// click.
			if (CanTouchEnded())
			{
				base.OnTouchEnded(point);

				ScaleDown();

				if (particleToEmit != null)
				{
					particleToEmit.SetActive(true);
				}

				Selected = false;

				// Listeners run before the click sound and input block, so a handler that disables
				// the button still gets the sound.
				NotifyTouched();

				// When a Shouter is present it owns the click sound; the direct AudioManager call
				// is only the fallback.
				if (gameClient.Shouter != null)
				{
					gameClient.Shouter.Shout(CommonShouterKeys.ButtonClick);
				}
				else
				{
					// Play the click sound
					AudioManager.Instance.PlaySound(ClickSoundPath);
				}


				if (BlockInput)
				{
					// block input for now
					GameController.GetCurrentScene().BlockInput(BlockTime);
				}
			}
		}

		public virtual void UnTouch()
		{
			if (!Disabled)
			{
				ScaleDown();

				Selected = false;
			}
		}

		protected virtual void ScaleUp()
		{
			if (pressedAnimation != null)
			{
				PlayAnimation(pressedAnimation);
			}
			else if (ScaleOnTouch)
			{
				// Scales to 110% of the default x scale over 0.1 seconds.
				RunAction(new NodeActionScaleTo(0.1f, 1.1f * DefaultScale.x, false).OnFinish(x =>
				{
					if (stationaryAnimation != null)
					{
						PlayAnimation(stationaryAnimation);
					}
				}));
			}
		}

		protected virtual void ScaleDown()
		{
			if (pressedAnimation != null &&
				releasedAnimation != null)
			{
				PlayAnimation(releasedAnimation);
			}
			else if (ScaleOnTouch)
			{
				RunAction(new NodeActionScaleTo(0.1f, 1.0f * DefaultScale.x, false).OnFinish(x =>
				{
					if (stationaryAnimation != null)
					{
						// Stops the looping stationary clip once the button is back to its default
						// size.
						anim.Stop();
					}
				}));
			}
		}

		public virtual void UpdatePreset()
		{
			ConditionalInitCustomShader();

			// Disabled takes priority over Selected, which takes priority over Normal.
			ShaderPreset preset = Disabled ? DisabledPreset : (Selected ? SelectedPreset : NormalPreset);
			if (preset != null)
			{
				customShader.SetPreset(preset);
			}
		}

		public virtual void UpdateState()
		{
			// Disabled state wins over any label or price: only the sprite name changes here,
			// presets follow when UsePreset is on.
			SetSprite(Disabled ? spriteDisabled : spriteNormal);

			if (UsePreset)
			{
				UpdatePreset();
			}
		}

		public void SetSprite(string spriteName)
		{
			// Lazily reads the collection in case SetSprite is called before OnAwake has run.
			if (collection == null && CurrentSprite != null)
			{
				UpdateSpriteCollection();
			}

			if (CurrentSprite != null && collection != null && collection.GetSpriteIdByName(spriteName) != -1)
			{
				CurrentSprite.SetSprite(collection, spriteName);
			}
			else if (CurrentSprite != null && collection != null && collection.GetSpriteIdByName(spriteNormal) != -1)
			{
				//fall back if selected sprite is not present
				CurrentSprite.SetSprite(collection, spriteNormal);
			}
		}

		public void SetLabel(string text)
		{
			if (ButtonLabel != null)
			{
				ButtonLabel.text = text;
			}
		}

		public void SetPrice(Pair<CurrencyType, long> price)
		{
			if (price != null)
			{
				SetPrice(price.First, price.Second);
			}
			else
			{
				// A null pair hides the price panel; the currency passed is irrelevant then.
				SetPrice(CurrencyType.Coins, (long?)null);
			}
		}

		public void SetPrice(CurrencyType currency, int? amount)
		{
			SetPrice(currency, amount.HasValue ? (long?)amount.Value : null);
		}

		public void SetPrice(CurrencyType currency, long? amount)
		{
			if (amount != null &&
				PricePanel)
			{
				if (PriceLabel)
				{
					long amountToDisplay = amount ?? 0;
					// display the amount and currency label (e.g. 10 coins)
					if (currency == CurrencyType.Points)
					{
						// Only Points show a localized word with the number, singular when the
						// amount is exactly 1.
						PriceLabel.text = string.Format("{0} {1}", amountToDisplay.ToStringLocale(), currency.ToStringLocale(amountToDisplay == 1));
					}
					else
					{
						// display only the amount (the sprite will show the icon of the currency)
						PriceLabel.text = amountToDisplay.ToStringLocale();
					}
				}

				if (PriceSprite)
				{
					// Every non-coin currency uses the "credits" icon; for Points it is hidden on
					// the next line anyway.
					PriceSprite.SetSprite(currency != CurrencyType.Coins ? "credits" : "coin");
					PriceSprite.SetActive(!(currency == CurrencyType.Points));
				}

				ShowPrice(true);
			}
			else
			{
				ShowPrice(false);
			}
		}

		public void SetPrice(CurrencyType currency, Item item)
		{
			if (item == null)
			{
				SetPrice(currency, (long?)null);
				return;
			}

			SetPrice(item.GetBestCurrency(currency));
		}

		public void ShowPrice(bool show)
		{
			if (PricePanel)
			{
				PricePanel.SetActive(show);
				if (show)
				{
					// GetComponent may return null; Map is expected to run the layout only when a
					// GridLayout is present.
					PricePanel.GetComponent<GridLayout>().Map(l => l.LayoutLater());
				}
			}

			if (ButtonLabel)
			{
				// Without a price the label moves to the button centre.
				ButtonLabel.transform.localPosition = show ? initialLablePosition : Vector3.zero;
			}

			HasPrice = show;
		}

		/// <summary>
		/// Disables this button, making it un-touchable.
		/// </summary>
		public void Disable()
		{
			this.Disabled = true;
			UpdateState();
		}

		/// <summary>
		/// Enables this button.
		/// </summary>
		public void Enable()
		{
			this.Disabled = false;
			UpdateState();
		}

		/// <summary>
		/// Enables this button.
		/// </summary>
		/// <param name="enable"><c>True</c> to enable this button, otherwise <c>false</c> to disable it.</param>
		public virtual void Enable(bool enable)
		{
			if (enable)
			{
				Enable();
			}
			else
			{
				Disable();
			}
		}

		public void UpdateSprite(string spriteName, tk2dSpriteCollectionData collection = null)
		{
			if (collection != null)
			{
				this.collection = collection;
			}

			spriteNormal = spriteName;
			// Keeps the disabled name in step with the new normal sprite before refreshing.
			spriteDisabled = this.spriteNormal + "-disabled";
			UpdateState();
		}
	}
}
