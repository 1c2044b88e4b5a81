/*
 * On Awake, calls two TaldaRio.Extensions helpers on this GameObject, first with LayerName and
 * then with OrderIncrememnet. UpdateSortingLayers can be called again later to reapply both calls.
 */
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio
{
    public class SortingLayer : MonoBehaviour
    {
        #region Public Fields
        public int OrderIncrememnet;
        public string LayerName = "UI";
        #endregion
        #region UnityMethods
        private void Awake()
        {
            UpdateSortingLayers();
        }
        #endregion
        #region Public Methods
        public void UpdateSortingLayers()
        {
            gameObject.SetSortingLayerRecursively(LayerName);
            gameObject.IncSortingOrderRecursively(OrderIncrememnet, null);
        }
        #endregion
    }
}
