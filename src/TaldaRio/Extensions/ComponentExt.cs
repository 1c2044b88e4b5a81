using System;
using System.Collections.Generic;
using UnityEngine;

namespace TaldaRio.Extensions
{
    /// <summary>
    /// The GameObject extensions of MiscExt for components (they act on the component's object),
    /// the bounds of an object's renderers, and the children of a transform.
    /// </summary>
    public static class ComponentExt
    {
        /// <summary>
        /// The component's object, or null for a missing or destroyed component.
        /// </summary>
        public static GameObject GetGameObjectSafe(this Component component)
        {
            return component == null ? null : component.gameObject;
        }

        public static void SetActive(this Component component, bool active)
        {
            component.gameObject.SetActive(active);
        }

        public static bool IsActive(this Component component)
        {
            return component.gameObject.IsActive();
        }

        public static bool IsVisible(this Component component)
        {
            return component.gameObject.IsVisible();
        }

        public static string GetGameObjectPath(this Component component)
        {
            return component.gameObject.GetGameObjectPath();
        }

        /// <summary>
        /// Whether the object holds a T (none is made for the asking).
        /// </summary>
        public static bool HasComponent<T>(this Component component)
        {
            return component.GetComponents<T>().Length > 0;
        }

        public static T GetOrAddComponent<T>(this Component component) where T : Component
        {
            return component.gameObject.GetOrAddComponent<T>();
        }

        public static string GetSortingLayer(this Component component)
        {
            return component.gameObject.GetSortingLayer();
        }

        public static int GetSortingOrder(this Component component)
        {
            return component.gameObject.GetSortingOrder();
        }

        public static void IncSortingOrderRecursively(this Component component, int increment,
                                                      Func<Renderer, bool> isValidRenderer = null)
        {
            component.gameObject.IncSortingOrderRecursively(increment, isValidRenderer);
        }

        /// <summary>
        /// The bounds of the object's own renderer; for an object without one, those of the
        /// renderers below it (GetMaxBounds).
        /// </summary>
        public static Bounds GetBounds(this Component component)
        {
            Renderer[] own = component.GetComponents<Renderer>();
            return own.Length > 0 ? own[0].bounds : component.GetMaxBounds();
        }

        /// <summary>
        /// The bounds that hold every renderer of the active objects from this one down, leaving
        /// out the objects named excludeName (a popup's "DimFade"). Without any, an empty box at
        /// the object's position.
        /// </summary>
        public static Bounds GetMaxBounds(this Component component, string excludeName = null)
        {
            Bounds bounds = new Bounds(component.transform.position, Vector3.zero);
            bool found = false;
            foreach (Renderer renderer in component.GetComponentsInChildren<Renderer>())
            {
                if (excludeName != null && renderer.gameObject.name == excludeName)
                {
                    continue;
                }
                if (!found)
                {
                    bounds = renderer.bounds;
                    found = true;
                }
                else
                {
                    bounds.Encapsulate(renderer.bounds);
                }
            }
            return bounds;
        }

        /// <summary>
        /// The x-y extent of GetMaxBounds (or of GetBounds when max is false).
        /// </summary>
        public static Rect GetBoundsAsRect(this Component component, bool max = true)
        {
            Bounds bounds = max ? component.GetMaxBounds() : component.GetBounds();
            return new Rect(bounds.min.x, bounds.min.y, bounds.size.x, bounds.size.y);
        }

        /// <summary>
        /// The direct children, in order. The list is taken at the call, so the children may be
        /// changed while it is walked.
        /// </summary>
        public static List<Transform> Children(this Transform transform)
        {
            List<Transform> children = new List<Transform>();
            foreach (Transform child in transform)
            {
                children.Add(child);
            }
            return children;
        }

        /// <summary>
        /// The direct children that are active themselves, in order.
        /// </summary>
        public static List<Transform> ActiveChildren(this Transform transform)
        {
            return transform.Children().FindAll(child => child.gameObject.activeSelf);
        }
    }
}
