using UnityEngine;

namespace TaldaRio
{
	/// <summary>
	/// Puts the particle renderer of its object in a sorting layer and order, which particles
	/// cannot be given in the editor. Changing OrderInLayer applies at once.
	/// </summary>
	public class ChangeParticleSortingLayer : MonoBehaviour
	{
		public string SortingLayerName = "Default";

		[SerializeField]
		private int orderInLayer;

		public int OrderInLayer
		{
			get { return orderInLayer; }
			set
			{
				orderInLayer = value;
				Apply();
			}
		}

		private void Start()
		{
			Apply();
		}

		private void Apply()
		{
			var particleRenderer = renderer;
			if (particleRenderer != null)
			{
				if (!string.IsNullOrEmpty(SortingLayerName))
				{
					particleRenderer.sortingLayerName = SortingLayerName;
				}
				particleRenderer.sortingOrder = orderInLayer;
			}
		}
	}
}
