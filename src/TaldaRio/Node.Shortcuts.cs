using UnityEngine;
using System.Collections.Generic;
using TaldaRio.Extensions;

namespace TaldaRio
{
	public partial class Node
	{
		#region Shortcuts
		protected Locales locales
		{
			get { return PersistentSingleton<Locales, HideInHierarchy>.GetInstance(); }
		}

		public void SetActive(bool active)
		{
			gameObject.SetActive(active);
		}

		/// <summary>
		/// Null instead of an exception when this node has been destroyed.
		/// </summary>
		public GameObject GetGameObjectSafe()
		{
			return this != null ? gameObject : null;
		}
		#endregion

		#region Bounds
		/// <summary>
		/// The bounds of this node and everything under it.
		/// </summary>
		public Bounds GetMaxBounds()
		{
			return gameObject.GetMaxBounds();
		}

		/// <summary>
		/// This node's bounds grown or shrunk around their centre; 1.2 makes them a fifth larger.
		/// </summary>
		public Bounds GetScaledBounds(float scale = 1f)
		{
			return ScaleBounds(gameObject.GetBounds(), scale);
		}

		public Bounds GetScaledMaxBounds(float scale = 1f)
		{
			return ScaleBounds(GetMaxBounds(), scale);
		}

		private static Bounds ScaleBounds(Bounds bounds, float scale)
		{
			return new Bounds(bounds.center, bounds.size * scale);
		}
		#endregion

		#region Children
		/// <summary>
		/// The components of type T on the direct children of parent (not on parent itself).
		/// Inactive children are left out unless includeInactive is set.
		/// </summary>
		public List<T> GetAllChildrenWidget<T>(GameObject parent, bool includeInactive) where T : Component
		{
			var result = new List<T>();
			if (parent != null)
			{
				foreach (Transform child in parent.transform)
				{
					if (includeInactive || child.gameObject.activeSelf)
					{
						result.AddRange(child.GetComponents<T>());
					}
				}
			}
			return result;
		}

		/// <summary>
		/// The components of type T anywhere under parent (not on parent itself), parents before
		/// their children. Without includeInactive, an inactive child and everything under it are
		/// left out.
		/// </summary>
		public List<T> GetAllChildrenWidgetRecursive<T>(GameObject parent, bool includeInactive) where T : Component
		{
			var result = new List<T>();
			if (parent != null)
			{
				AddChildrenWidgetRecursive(parent.transform, includeInactive, result);
			}
			return result;
		}

		private static void AddChildrenWidgetRecursive<T>(Transform parent, bool includeInactive, List<T> result) where T : Component
		{
			foreach (Transform child in parent)
			{
				if (includeInactive || child.gameObject.activeSelf)
				{
					result.AddRange(child.GetComponents<T>());
					AddChildrenWidgetRecursive(child, includeInactive, result);
				}
			}
		}
		#endregion
	}
}
