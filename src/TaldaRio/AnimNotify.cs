/*
 * Base for components that react to named animation notifies from the AnimationInstance on the
 * same object. CanTriggerNotify is the gate: it checks the reentrancy guard, enabled and IsActive,
 * the remaining trigger budget, an optional tag requirement and a case-insensitive name match,
 * then applies the optional threshold. TiggerNotify runs the subclass action, triggers every
 * notify found under the comma-separated post-trigger tags, and last calls PostTrigger to raise
 * OnEventTriggered and spend one trigger. At play time Init must run first, since it caches the
 * AnimationInstance and resets the counters these checks read.
 */
using System;
using System.Collections.Generic;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
	[RequireComponent(typeof(AnimationInstance))]
	public abstract class AnimNotify : Node
	{
		#region Types
		[Serializable]
		public class BaseNotifyData
		{
			public string Tag;
			public string NotifyName;
			public string PostTriggerTags;

			public int TriggerCount = -1;
			public int TriggerThreshold = -1;
		}
		#endregion

		#region Variables
		public BaseNotifyData BaseShoutData = new BaseNotifyData();

		[NonSerialized]
		private AnimationInstance _animInstance;
		/// <summary>
		/// With TriggerCount 2 this allows two completed triggers before CanTrigger fails;
		/// TriggerCount 0 never triggers, and a negative count means the budget is ignored.
		/// </summary>
		private int triggersLeft = -1;
		private uint triggerCount = 0;
		private string[] postTriggerTags;

		#endregion
		#region Properties
		public string Tag { get { return BaseShoutData.Tag; } }
		public string NotifyName { get { return BaseShoutData.NotifyName; } }

		public AnimationInstance AnimInstance
		{
			// During play only the instance cached by Init is returned, so it is null before Init
			// runs; in the editor it is looked up on this object.
			get { return Application.isPlaying ? _animInstance : GetComponent<AnimationInstance>(); }
		}

		public IAnimationManager AnimManager
		{
			get { return AnimInstance!= null ? AnimInstance.AnimManager : null; }
		}

		/// <summary>
		/// Set while TiggerNotify runs, so a post-tag chain that leads back to this notify is
		/// refused instead of recursing.
		/// </summary>
		private bool reEntrant;

		#endregion
		#region Events
		public event Action OnEventTriggered;

		#endregion
		#region Methods
		public virtual void Init(AnimationInstance manager)
		{
			_animInstance = manager;
			triggersLeft = BaseShoutData.TriggerCount;
			triggerCount = 0;
			reEntrant = false;
			postTriggerTags = GetPostTags();
			// Drops all subscribers, so handlers must be added again after each Init or Reset.
			OnEventTriggered = null;
		}

		public virtual void Reset()
		{
			Init(AnimInstance);
		}

		#endregion
		#region Callbacks
		protected string[] GetPostTags()
		{
			// Example: "a,,b" gives ["a", "b"], with entries left untrimmed; null or empty gives
			// null, which TiggerNotify treats as no post tags.
			return !string.IsNullOrEmpty(BaseShoutData.PostTriggerTags) ? BaseShoutData.PostTriggerTags.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries) : null;
		}

		protected virtual bool RequiresTag()
		{
			return false;
		}

		/// <summary>
		/// Sets how many times with trigger should activate. &lt; 0 is infinite trigger count.
		/// </summary>
		/// <param name="triggerCount"></param>
		public virtual void SetTriggerCount(int triggerCount)
		{
			BaseShoutData.TriggerCount = triggerCount;
			triggersLeft = triggerCount;
		}

		/// <summary>
		/// Counts every match. Example: threshold 3 is true on the 3rd, 6th and later matches; a
		/// threshold of 0 or less is disabled, so every match triggers.
		/// </summary>
		public bool CanTriggerNotify(string notifyName)
		{
			bool canTrigger = CanTrigger(notifyName);
			if (canTrigger)
			{
				triggerCount++;
				if (BaseShoutData.TriggerThreshold > 0)
				{
					return triggerCount % BaseShoutData.TriggerThreshold == 0;
				}
			}

			return canTrigger;
		}

		protected virtual bool CanTrigger(string notifyName)
		{
			return reEntrant == false && enabled && IsActive && (BaseShoutData.TriggerCount < 0 || triggersLeft > 0)
				&& (RequiresTag() == false || string.IsNullOrEmpty(Tag) == false) 
				&& notifyName.EqualsIgnoreCase(NotifyName);
		}

		public virtual void PostTrigger()
		{
			if (OnEventTriggered != null)
			{
				OnEventTriggered();
			}

			// Only a positive configured count is spent. PostTrigger is skipped if the action or a
			// post tag throws, so a failed trigger does not spend the budget.
			if (BaseShoutData.TriggerCount > 0)
			{
				triggersLeft--;
			}
		}

		public void TiggerNotify()
		{
			if (reEntrant == false)
			{
				try
				{
					reEntrant = true;

					OnTiggerNotify();

					if (postTriggerTags != null)
					{
						foreach (string postTag in postTriggerTags)
						{
							if (!string.IsNullOrEmpty(postTag) && postTag.EqualsIgnoreCase(Tag) == false)
							{
								List<AnimNotify> notifies = AnimInstance.FindNotifies<AnimNotify>(postTag);
								if (notifies != null)
								{
									foreach (AnimNotify notify in notifies)
									{
										notify.TiggerNotify();
									}
								}
								else
								{
									Log(string.Format("No notify was found with tag {0}", postTag));
								}
							}
						}
					}

					PostTrigger();
				}
				catch (Exception ex)
				{
					Error(string.Format("Failed to execute anim notify: {0}", ex), true);
				}
				finally
				{
					reEntrant = false;
				}
			}
			else
			{
				Error("Can not trigger due to reentrant loop!");
			}
		}

		protected abstract void OnTiggerNotify();

		#region Debugging
		public void Log(string text, bool fullPath = false)
		{
			DebugPrint(text, AnimationInstance.PrintType.Log, fullPath);
		}

		public void Warning(string text, bool fullPath = true)
		{
			DebugPrint(text, AnimationInstance.PrintType.Warning, fullPath);
		}

		public void Error(string text, bool fullPath = true)
		{
			DebugPrint(text, AnimationInstance.PrintType.Error, fullPath);
		}

		protected void DebugPrint(string text, AnimationInstance.PrintType type = AnimationInstance.PrintType.Log, bool fullPath = false)
		{
			// Errors print whenever an AnimationInstance exists; logs and warnings also need
			// EnableDebug. Output reads :Type: [time] [tag:name] => text.
			if (AnimInstance != null 
			 && (AnimInstance.EnableDebug || type == AnimationInstance.PrintType.Error))
			{
				string debugText = string.Format(":{0}: [{1}] [{2}:{3}] => {4}",
					fullPath ? string.Format("{0} ({1})", GetType().ToString(), this.GetGameObjectPath()) : GetType().ToString(),
					Time.realtimeSinceStartup,
					Tag ?? "NO-TAG",
					NotifyName,
					text
				);
				AnimInstance.DebugPrint(debugText, type);
			}
		}

		#endregion
		#endregion
	}
}
