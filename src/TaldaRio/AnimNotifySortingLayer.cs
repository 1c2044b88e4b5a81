/*
 * Changes the sorting layer, the sorting order, or both on the target Transform's GameObject,
 * using the recursive extension methods. UpdateLayer and UpdateOrder switch the two changes
 * independently. Increment chooses between the increment and set variants of the order call.
 */
using UnityEngine;
using System;
using TaldaRio.Extensions;

namespace TaldaRio
{
    public class AnimNotifySortingLayer : AnimNotifyGameObjectTarget
    {
        [Serializable]
        public class SortingLayerNotifyData
        {
            public bool UpdateLayer = true;
            /// <summary>
            /// The layer name defaults to "UI".
            /// </summary>
            public string LayerName = "UI";

            public bool UpdateOrder = true;
            public int Order;
            public bool Increment = true;
        }

        public SortingLayerNotifyData SortingLayerData = new SortingLayerNotifyData();

        protected override Type GetTargetType()
        {
            return typeof(Transform);
        }

        protected override void TriggerOnTarget()
        {
            Transform targetTrans = Target as Transform;

            if (SortingLayerData.UpdateLayer)
            {
                targetTrans.gameObject.SetSortingLayerRecursively(SortingLayerData.LayerName);
            }

            if (SortingLayerData.UpdateOrder)
            {
                // Both branches pass the same Order value; only the method that receives it
                // differs.
                if (SortingLayerData.Increment)
                {
                    targetTrans.gameObject.IncSortingOrderRecursively(SortingLayerData.Order);
                }
                else
                {
                    targetTrans.gameObject.SetSortingOrderRecursively(SortingLayerData.Order);
                }
            }
        }
    }
}
