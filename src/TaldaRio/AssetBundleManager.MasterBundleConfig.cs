using System;
using System.Collections;
using System.Collections.Generic;
using TaldaRio.Extensions;

namespace TaldaRio
{
    public partial class AssetBundleManager
    {
        public partial class MasterBundleConfig
        {
            /// <summary>
            /// Reads a master bundle description: "name", "version", "prefix" and
            /// "ispreinstalled" as in BundleConfig, "bundles" (a list of bundle descriptions, see
            /// BundleConfig.CreateFromArray) and "collections" (collection name to a list of
            /// indices into the bundle list; names are stored in lower case).
            /// </summary>
            public MasterBundleConfig(Hashtable hash)
            {
                Name            = hash.Get<string>("name", string.Empty);
                Version         = hash.Get<int>("version", -1);
                Prefix          = hash.Get<string>("prefix", string.Empty);
                IsPreInstalled  = hash.Get<bool>("ispreinstalled", false);

                ArrayList bundles = hash["bundles"] as ArrayList;
                BundleList = bundles != null ? BundleConfig.CreateFromArray(bundles) : new List<BundleConfig>();

                BundleCollection = new Dictionary<string, List<int>>();
                Hashtable collections = hash["collections"] as Hashtable;
                if (collections != null)
                {
                    foreach (DictionaryEntry entry in collections)
                    {
                        ArrayList indices = entry.Value as ArrayList;
                        if (entry.Key == null || indices == null)
                        {
                            continue;
                        }

                        List<int> indexList = new List<int>();
                        foreach (object index in indices)
                        {
                            // Indices outside the bundle list are dropped here, so the lookups
                            // in GetBundlesFromCollection stay in range.
                            int value = Convert.ToInt32(index);
                            if (value >= 0 && value < BundleList.Count)
                            {
                                indexList.Add(value);
                            }
                        }
                        BundleCollection[entry.Key.ToString().ToLowerInvariant()] = indexList;
                    }
                }
            }
        }
    }
}
