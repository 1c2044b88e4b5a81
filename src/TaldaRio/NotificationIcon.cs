/*
 * Shows a count label that animates whenever the count changes. A change from zero makes the icon
 * pop in from zero scale with a bounce, and any other change shrinks it and bounces it back. The
 * last count is cached, so calls with the same value are ignored.
 */
using static TaldaRio.Interpolator;
using System;
using UnityEngine;

namespace TaldaRio
{
	public class NotificationIcon : Node
	{
		private tk2dTextMesh labelCount;

		private int oldCount;

		protected override void OnAwake()
		{
			base.OnAwake();
			labelCount = GetChildWidget<tk2dTextMesh>("LabelCount");
		}

		public void SetCount(int count)
		{
			if (count != oldCount)
			{
				// Coming from zero, the icon starts at zero scale and bounces to 0.5 over 0.25
				// seconds, for example when going from 0 to 3.
				if (oldCount == 0)
				{
					base.transform.localScale = Vector2.zero;
					RunAction(new NodeActionScaleTo(0.25f, 0.5f, 0.5f, false)
					{
						Interpolator = new BounceOut()
					});
				}
				else
				{
					NodeActionScaleTo action = new NodeActionScaleTo(0.125f, 0.25f, 0.25f, false)
					{
						Interpolator = new Linear()
					};
					NodeActionScaleTo action2 = new NodeActionScaleTo(0.125f, 0.5f, 0.5f, false)
					{
						Interpolator = new BounceOut()
					};
					RunAction(new NodeActionSequence(action, action2));
				}
				oldCount = count;
				labelCount.text = count.ToString();
			}
		}

		public int GetCount()
		{
			try
			{
				// Reads the count back by parsing the label text. Any parse failure is logged and
				// yields 0.
				return Convert.ToInt32(labelCount.text);
			}
			catch (Exception ex)
			{
				Debug.Log("Failed to get notification count, returning 0 intsead. " + ex);
				return 0;
			}
		}
	}
}
