/*
 * Serializable settings asset, obtained through BaseSettings, holding two bundle URL flags, a list
 * of collection ids and a name-to-version list for bundles. GetCollectionIds reads the shared
 * instance, and FindBundleMeta looks up a bundle's position in the metadata list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio
{
  public class BundleSettings : BaseSettings<BundleSettings>
  {
    public BundleSettingsEntry Settings;
    public CollectionSettingsEntry CollectionSettings;
    public List<BundleMetaDataEntry> BundleMetaData;

    [Serializable]
    public class BundleSettingsEntry
    {
      public bool UseVersionURL;
      public bool UseStaticCDN;

      public BundleSettingsEntry()
      {
      }

      /// <summary>
      /// Copy constructor; it copies both flags, so the copy does not share state with other.
      /// </summary>
      public BundleSettingsEntry(BundleSettingsEntry other)
      {
        UseVersionURL = other.UseVersionURL;
        UseStaticCDN = other.UseStaticCDN;
      }
    }

    [Serializable]
    public class CollectionSettingsEntry
    {
      public List<string> CollectionIdList;
    }

    [Serializable]
    public class BundleMetaDataEntry
    {
      public string BundleName;
      public int BundleVersion;

      public BundleMetaDataEntry(string bundleName, int bundleVersion)
      {
        BundleName = bundleName;
        BundleVersion = bundleVersion;
      }
    }

    public static List<string> GetCollectionIds()
    {
      var instance = BundleSettings.GetInstance();
      if (instance != null)
      {
        // When no settings instance exists the result is null, so callers must handle that case.
        return instance.CollectionSettings.CollectionIdList.RemoveDuplicates(true).ToLower();
      }

      return null;
    }

    public int FindBundleMeta(string bundleName)
    {
      for (int i = 0; i < BundleMetaData.Count; i++)
      {
        // The match is case-sensitive and ordinal; entries with null or empty names are skipped,
        // the first match wins and -1 means not found.
        if (!string.IsNullOrEmpty(BundleMetaData[i].BundleName)
           && (BundleMetaData[i].BundleName.Equals(bundleName)))
        {
          return i;
        }
      }

      return -1;
    }
  }
}
