using UnityEngine;

namespace TaldaRio
{
	/// <summary>
	/// Fades the target and everything under it (2D Toolkit sprites and labels, sprite renderers)
	/// from its current opacity to the given one, keeping each colour's RGB.
	/// </summary>
	public class NodeActionAlphaTo : NodeAction
	{
		private readonly float alpha;
		private float start;

		public NodeActionAlphaTo(float duration, float alpha, Interpolator interpolator = null)
			: base(duration, interpolator)
		{
			this.alpha = Mathf.Clamp01(alpha);
		}

		protected override void OnRun()
		{
			start = GetOpacity(GameObject);
		}

		protected override void OnStep(float eased)
		{
			SetOpacity(GameObject, Lerp(start, alpha, eased));
		}

		/// <summary>
		/// The alpha of the first sprite, label or sprite renderer found, as Node.GetOpacity reads
		/// it; 1 when there is none.
		/// </summary>
		private static float GetOpacity(GameObject target)
		{
			foreach (var sprite in target.GetComponentsInChildren<tk2dBaseSprite>())
			{
				return sprite.color.a;
			}

			foreach (var label in target.GetComponentsInChildren<tk2dTextMesh>())
			{
				return label.color.a;
			}

			foreach (var renderer in target.GetComponentsInChildren<SpriteRenderer>())
			{
				return renderer.color.a;
			}

			return 1f;
		}

		private static void SetOpacity(GameObject target, float opacity)
		{
			opacity = Mathf.Clamp01(opacity);

			foreach (var sprite in target.GetComponentsInChildren<tk2dBaseSprite>())
			{
				sprite.color = Utils.ColorWithAlpha(sprite.color, opacity);
			}

			foreach (var label in target.GetComponentsInChildren<tk2dTextMesh>())
			{
				label.color = Utils.ColorWithAlpha(label.color, opacity);
			}

			foreach (var renderer in target.GetComponentsInChildren<SpriteRenderer>())
			{
				renderer.color = Utils.ColorWithAlpha(renderer.color, opacity);
			}
		}
	}
}
