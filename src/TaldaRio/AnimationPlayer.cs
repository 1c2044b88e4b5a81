/*
 * A node component that plays one keyed animation at a time: it finds the definition through the
 * game client's animation manager and drives an AnimationInstance, either one on its own object or
 * a copy of the definition's prefab. While playing it hides the object's own tk2d sprite. Stopping
 * either cleans up at once or first tweens the instance back to its starting transform.
 * CleanupAnimation shows the sprite again and destroys child players and child instances,
 * including those made by PlayChildAnimation.
 */
using System;
using System.Collections.Generic;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
	public class AnimationPlayer : Node
	{
		#region Actions
		private tk2dBaseSprite originalSprite = null;

		public bool HideOriginalSprite = true;
		private NodeAction hideAnimation;
		private Vector3 initialScale;
		private Vector2 initialPosition;
		private Quaternion initialRotation;

		#endregion
		#region Properties
		public string CurrentAnimationKey { get; private set; }
		public AnimationInstance CurrentAnimInstance { get; private set; }

		#endregion
		#region Events
		public event AnimationInstance.OnTriggerEventDelegate OnTriggerEvent;

		#endregion
		#region Methods
		public bool IsPlaying(string animationKey)
		{
			return (string.IsNullOrEmpty(CurrentAnimationKey) == false 
				 && CurrentAnimationKey.EqualsIgnoreCase(animationKey));
		}

		public bool PlayAnimation(string animationKey, bool? enableDebug = null, AnimationInstance.PlayType? type = null)
		{
			bool played = true;

			// Replaying the key that is already playing, in any casing, returns true without
			// restarting.
			if (IsPlaying(animationKey) == false)
			{
				played = false;

				StopAnimation();

				// An empty key or a key with no definition returns false, after the current
				// animation has already been stopped.
				AnimBundle.AnimationDefinition animDef = string.IsNullOrEmpty(animationKey) ? null : gameClient.AnimManager.GetAnimation(animationKey);
				if (animDef != null)
				{
					CurrentAnimInstance = GetComponent<AnimationInstance>();

					// An AnimationInstance on this object takes priority; the prefab is
					// instantiated only when none exists, and a copy without the component is
					// destroyed.
					if (CurrentAnimInstance == null && animDef.AnimationInstancePrefab != null)
					{
						GameObject instanceObj = InstantiateObject(animDef.AnimationInstancePrefab);
						CurrentAnimInstance = !instanceObj ? null : instanceObj.GetComponent<AnimationInstance>();
						if (CurrentAnimInstance)
						{
							instanceObj.SetSortingLayerRecursively(this.GetSortingLayer());
							instanceObj.name = "AnimationInstance_" + animationKey;
						}
						else if(instanceObj)
						{
							Utils.Destroy(instanceObj);
						}
					}

					if (CurrentAnimInstance != null)
					{
						CurrentAnimationKey = animationKey;
						CurrentAnimInstance.Init(this, animDef);
						if (enableDebug != null)
						{
							CurrentAnimInstance.EnableDebug = enableDebug.GetValueOrDefault();
						}
						if (type != null)
						{
							CurrentAnimInstance.Type = type.GetValueOrDefault();
						}
						// Adds the handlers subscribed to OnTriggerEvent at this moment; delegates
						// combine by value, so handlers added to the player later are not
						// forwarded to this instance.
						CurrentAnimInstance.OnTriggerEvent += OnTriggerEvent;
						CurrentAnimInstance.Play();						
						UpdateHideOriginal(false);
						// Recorded so the hide tween in StopAnimation returns the instance to this
						// transform.
						initialScale = CurrentAnimInstance.transform.localScale;
						initialPosition = CurrentAnimInstance.transform.localPosition;
						initialRotation = CurrentAnimInstance.transform.localRotation;
						played = true;
					}
					else
					{
						StopAnimation(true);
						Debug.LogError(string.Format("Can not play animation {0}!", animationKey));
					}
				}
			}

			return played;
		}

		public bool PlayChildAnimation(string animationKey, bool? enableDebug = null, AnimationInstance.PlayType? type = null)
		{
			// Needs a current animation, because the child copies its sorting layer.
			if(CurrentAnimInstance != null)
			{
				GameObject animPlayerObject = new GameObject("AnimationPlayer_" + animationKey);

				animPlayerObject.transform.parent = transform;
				animPlayerObject.transform.localScale = Vector3.one;
				animPlayerObject.transform.localPosition = Vector3.zero;

				AnimationPlayer animPlayer = animPlayerObject.AddComponent<AnimationPlayer>();

				// The child is a separate AnimationPlayer under this transform, so
				// CleanupAnimation destroys it along with this player's animation.
				if(animPlayer.PlayAnimation(animationKey, enableDebug, type) == false)
				{
					Utils.Destroy(animPlayerObject);
					return false;
				}

				animPlayerObject.SetSortingLayerRecursively(CurrentAnimInstance.GetSortingLayer());

				return true;
			}

			return false;
		}

		public void StopAnimation(bool force = false)
		{
			// Without force, nothing happens when no key is playing.
			if (force || string.IsNullOrEmpty(CurrentAnimationKey) == false)
			{
				// Forced stops, and stops with no instance, skip the tween and clean up at once.
				if (force || CurrentAnimInstance == null)
				{
					CleanupAnimation();
				}
				else
				{
					// Clearing the key first makes IsPlaying false for the whole 0.125 second
					// tween.
					CurrentAnimationKey = null;

					if (hideAnimation != null)
					{
						this.StopAction(hideAnimation);
						hideAnimation = null;
					}

					hideAnimation = new NodeActionParallel(new NodeAction[] {
						new NodeActionScaleTo(0.125f, initialScale.x, initialScale.y, false),
						new NodeActionMoveTo(0.125f, initialPosition, false, null),
						new NodeActionRotateToQuat(0.125f, InitialRotation, false, false, null),
					}).OnFinish((a) =>
					{
						CleanupAnimation();
					});

					RunAction(hideAnimation, CurrentAnimInstance.gameObject);

					CurrentAnimInstance.Stop();
					CurrentAnimInstance.OnTriggerEvent -= OnTriggerEvent;
					// The instance is stopped and released now; the tween keeps running on its
					// GameObject, and CleanupAnimation removes it when the tween finishes.
					CurrentAnimInstance = null;
				}
			}
		}

		private void CleanupAnimation()
		{
			CurrentAnimationKey = null;
			if (CurrentAnimInstance)
			{
				CurrentAnimInstance.Stop();
				CurrentAnimInstance.OnTriggerEvent -= OnTriggerEvent;
				CurrentAnimInstance = null;
			}

			if (hideAnimation != null)
			{
				this.StopAction(hideAnimation);
				hideAnimation = null;
			}

			UpdateHideOriginal(true);

			List<AnimationPlayer> players = this.GetAllChildrenWidget<AnimationPlayer>(gameObject);
			foreach (AnimationPlayer player in players)
			{
				GameObject playerObject = player.GetGameObjectSafe();
				if (playerObject)
				{
					Utils.Destroy(playerObject);
				}
			}

			/// Destroy holdover instance if players didn't get cleaned
			List<AnimationInstance> instances = this.GetAllChildrenWidget<AnimationInstance>(gameObject);
			foreach (AnimationInstance instance in instances)
			{
				instance.OnTriggerEvent -= OnTriggerEvent;
				GameObject instanceObject = instance.GetGameObjectSafe();
				if (instanceObject)
				{
					Utils.Destroy(instanceObject);
				}
			}
		}

		public void UpdateHideOriginal(bool show)
		{
			// Does nothing unless HideOriginalSprite is set; the sprite is looked up once and
			// cached. Called with false on play and true on cleanup.
			if (HideOriginalSprite)
			{
				if (originalSprite == null)
				{
					originalSprite = GetComponent<tk2dBaseSprite>();
				}

				if (originalSprite != null)
				{
					originalSprite.SetVisible(show);
				}
			}
		}
		#endregion

		#region Inherits
		protected override void OnDie()
		{
			base.OnDie();

			// Dying or being deactivated stops without the tween.
			StopAnimation(true);
		}
		
		protected override void OnActiveChanged(bool bEnable)
		{
			base.OnActiveChanged(bEnable);

			if (bEnable == false)
			{
				StopAnimation(true);
			}
		}
		#endregion
	}
}
