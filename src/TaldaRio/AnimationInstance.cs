using System.Collections.Generic;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
	/// <summary>
	/// Root of one spawned animation (the prefab of an AnimBundle.AnimationDefinition), played by
	/// an AnimationPlayer. Play starts its Unity animations; their animation events call
	/// TiggerAnimNotify with a notify name, which fires the AnimNotify components under it that
	/// listen for that name, and then OnTriggerEvent. With PlayType.All, Stop also stops the 2D
	/// Toolkit sprite animators that notifies started.
	/// </summary>
	public class AnimationInstance : Node
	{
		#region Types
		public delegate void OnTriggerEventDelegate(AnimationInstance instance, string eventName);

		public enum PlayType
		{
			UnityAnimation,
			All,
		}

		public enum PrintType
		{
			Log,
			Warning,
			Error,
		}
		#endregion

		#region Variables
		public bool EnableDebug = false;
		public PlayType Type = PlayType.All;

		private List<AnimNotify> notifies;
		#endregion

		#region Properties
		public AnimationPlayer Player { get; private set; }
		public IAnimationManager AnimManager { get; private set; }
		#endregion

		#region Events
		public event OnTriggerEventDelegate OnTriggerEvent;
		#endregion

		#region Methods
		public void Init(AnimationPlayer player, AnimBundle.AnimationDefinition definition)
		{
			Player = player;
			var client = PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance;
			AnimManager = client != null ? client.AnimManager : null;

			notifies = new List<AnimNotify>(GetComponentsInChildren<AnimNotify>());
			foreach (AnimNotify notify in notifies)
			{
				notify.Init(this);
			}
		}

		public void Play()
		{
			DebugPrint(string.Format(":AnimationInstance: [{0}] Play ({1})", name, Type), PrintType.Log);
			foreach (UnityEngine.Animation animation in GetComponentsInChildren<UnityEngine.Animation>())
			{
				if (animation.clip != null)
				{
					animation.Play(animation.clip.name);
				}
			}
		}

		/// <summary>
		/// Resetting the notifies stops the sounds, loops and clips they started.
		/// </summary>
		public void Stop()
		{
			DebugPrint(string.Format(":AnimationInstance: [{0}] Stop", name), PrintType.Log);
			foreach (UnityEngine.Animation animation in GetComponentsInChildren<UnityEngine.Animation>())
			{
				animation.Stop();
			}

			if (Type == PlayType.All)
			{
				foreach (tk2dSpriteAnimator animator in GetComponentsInChildren<tk2dSpriteAnimator>())
				{
					animator.StopAndResetFrame();
				}
			}

			foreach (AnimNotify notify in GetNotifies())
			{
				notify.Reset();
			}
		}

		/// <summary>
		/// Called by animation events and by notifies: fires every notify that accepts the name.
		/// </summary>
		public void TiggerAnimNotify(string notifyName)
		{
			if (string.IsNullOrEmpty(notifyName))
			{
				return;
			}

			DebugPrint(string.Format(":AnimationInstance: [{0}] Notify {1}", name, notifyName), PrintType.Log);
			foreach (AnimNotify notify in GetNotifies().ToArray())
			{
				if (notify != null && notify.CanTriggerNotify(notifyName))
				{
					notify.TiggerNotify();
				}
			}

			if (OnTriggerEvent != null)
			{
				OnTriggerEvent(this, notifyName);
			}
		}

		/// <summary>
		/// The notifies of type T with the tag (without case); null when there is none.
		/// </summary>
		public List<T> FindNotifies<T>(string tag) where T : AnimNotify
		{
			List<T> found = null;
			foreach (AnimNotify notify in GetNotifies())
			{
				T typed = notify as T;
				if (typed != null && tag.EqualsIgnoreCase(typed.Tag))
				{
					if (found == null)
					{
						found = new List<T>();
					}
					found.Add(typed);
				}
			}
			return found;
		}

		/// <summary>
		/// Logs only with EnableDebug, except errors, which are always logged.
		/// </summary>
		public void DebugPrint(string text, PrintType type)
		{
			if (!EnableDebug && type != PrintType.Error)
			{
				return;
			}

			switch (type)
			{
				case PrintType.Warning:
					Debug.LogWarning(text);
					break;
				case PrintType.Error:
					Debug.LogError(text);
					break;
				default:
					Debug.Log(text);
					break;
			}
		}

		private List<AnimNotify> GetNotifies()
		{
			if (notifies == null)
			{
				notifies = new List<AnimNotify>(GetComponentsInChildren<AnimNotify>());
			}
			return notifies;
		}
		#endregion
	}
}
