using System;
using System.Collections.Generic;
using UnityEngine;

using TaldaRio;
using TaldaRio.Extensions;

namespace TaldaRio
{
  /// <summary>
  /// Allows you to load a sprite from an Asset Bundle.
  /// </summary>
  public class SpriteLoader : Node
  {
    #region Fields

    /// <summary>
    /// Name of the collection asset.
    /// </summary>
    public string CollectionIDName; //!< Link the name of the collection asset.

    /// <summary>
    /// Name of the sprite.
    /// </summary>
    public string SpriteName; //!< The name of the sprite in the collection.

    /// <summary>
    /// Use master bundles to load sprite.
    /// </summary>
    public bool UseMasterBundle = true; //!< Use master bundles to load sprite.

    /// <summary>
    /// When true, will deactivate game object if sprite fails to load.
    /// </summary>
    public bool DeActivateOnFail = true;

    /// <summary>
    /// When true, will load sprite on scene start.
    /// </summary>
    public bool LoadOnStart;

    /// <summary>
    /// When true, will override GetSpriteName() to allow for custom behavior.
    /// </summary>
    public bool UseCustomSpriteName;

    /// <summary>
    /// When true, will override GetCollectionIDName() to allow for custom behavior.
    /// </summary>
    public bool UseCustomCollectionName;

    /// <summary>
    /// When true, will use the current collection name instead of public CollectioNIDName.
    /// </summary>
    public bool UseCurrentCollectionnName = true; //!< When true, will use the current collection name instead of public CollectioNIDName.

    /// <summary>
    /// The cached sprite component.
    /// </summary>
    private tk2dBaseSprite cachedSprite;

    /// <summary>
    /// This callback is called when a sprite from one of the master bundles
    /// are loaded.
    /// </summary>
    public Action<SpriteLoader, bool> OnLoad;

    #endregion

    #region Unity Events

    /// <summary>
    /// Awake only assigns the collection and keeps the sprite hidden. Start then picks and shows
    /// the actual sprite, so the collection is in place before any Start code runs.
    /// </summary>
    protected override void OnAwake()
    {
      base.OnAwake();
      LoadSpriteOnStart(collectionOnly: true);
    }

    protected override void OnStart()
    {
      base.OnStart();
      LoadSpriteOnStart(collectionOnly: false);
    }

    #endregion

    private void LoadSpriteOnStart(bool collectionOnly = false)
    {
      tk2dBaseSprite sprite = GetSprite();

      // Nothing happens without a tk2d sprite on this object or when LoadOnStart is off.
      if (!sprite || !LoadOnStart)
        return;

      bool isSpriteLoaded = false;

      if (UseMasterBundle)
      {
        AssetBundleManager abManager = AssetBundleManager.Instance;

        if (abManager && UseMasterBundle)
        {
          // Master bundles are tried in list order, and the first one that loads wins.
          foreach (AssetBundleManager.MasterBundleConfig masterConfig in abManager.MasterBundles)
          {
            isSpriteLoaded = Load(masterConfig, handleVisibility: false, collectionOnly: collectionOnly);

            if (isSpriteLoaded)
            {
              break;
            }
          }

        }
      }
      else
      {
        isSpriteLoaded = Load(handleVisibility: false, collectionOnly: collectionOnly);
      }

      // Fails are hidden here by deactivating the object, whereas the Load methods only toggle
      // visibility.
      if (!isSpriteLoaded && DeActivateOnFail)
      {
        sprite.SetActive(false);
      }
    }

    protected tk2dBaseSprite GetSprite()
    {
      if (cachedSprite == null)
      {
        cachedSprite = GetComponent<tk2dBaseSprite>();
      }

      return cachedSprite;
    }

    /// <summary>
    /// Overload this method to handle any change in getting the collectionID.
    /// </summary>
    protected virtual string GetCollectionIDName()
    {
      return CollectionIDName;
    }

    /// <summary>
    /// Overload this method to handle any change in getting the spriteName
    /// </summary>
    protected virtual string GetSpriteName()
    {
      return SpriteName;
    }

    /// <summary>
    /// If this runs before GetSprite has been called, cachedSprite is still unassigned.
    /// </summary>
    private void OnMasterBundleLoaded(AssetBundleManager.MasterBundleConfig masterBundle)
    {
      bool isSpriteLoaded = Load(masterBundle);

      if (!isSpriteLoaded && DeActivateOnFail)
      {
        cachedSprite.SetVisible(false);
      }

      return;
    }

    /// <summary>
    /// With collectionOnly, only the first matching bundle's collection is assigned and the sprite
    /// stays hidden. Otherwise each matching bundle is tried until the sprite name resolves in one
    /// of them.
    /// </summary>
    public bool Load(AssetBundleManager.MasterBundleConfig masterConfig, bool handleVisibility = true, bool collectionOnly = false)
    {
      AssetBundleManager abManager = AssetBundleManager.Instance;
      tk2dBaseSprite sprite = GetSprite();

      if (abManager && sprite && masterConfig != null)
      {
        List<AssetBundleManager.BundleConfig> collections = masterConfig.GetBundlesFromCollection(GetCollectionIDName()); ;

        if (collections != null && collections.Count > 0)
        {
          if (collectionOnly)
          {
            sprite.Collection = abManager.LoadCollection(collections[0].Name);
            sprite.SetVisible(false);
            return true;
          }
          else
          {
            foreach (AssetBundleManager.BundleConfig collection in collections)
            {
              if (LoadFromCollection(collection))
              {
                sprite.SetVisible(true);
                return true;
              }
            }
          }
        }
      }

      // On failure, the sprite is hidden only when both handleVisibility and DeActivateOnFail are
      // set. Start passes false for handleVisibility and handles the failure itself.
      if (sprite != null)
      {
        if (handleVisibility && DeActivateOnFail)
        {
          sprite.SetVisible(false);
        }
      }

      return false;
    }

    /// <summary>
    /// This version ignores master bundles and uses CollectionIDName directly, not
    /// GetCollectionIDName.
    /// </summary>
    public bool Load(bool handleVisibility = true, bool collectionOnly = false)
    {
      AssetBundleManager abManager = AssetBundleManager.Instance;
      tk2dBaseSprite sprite = GetSprite();

      if (abManager && sprite)
      {
        // Load Collection or a code drive change of bundle.
        if (collectionOnly)
        {
          sprite.Collection = abManager.LoadCollection(CollectionIDName);
          sprite.SetVisible(false);
          return true;
        }
        // Assuming the sprite already has a collection and we are just changing sprite of the existing collection.
        else if (LoadFromCurrentCollection())
        {
          sprite.SetVisible(true);
          return true;
        }
      }

      if (sprite != null)
      {
        if (handleVisibility && DeActivateOnFail)
        {
          sprite.SetVisible(false);
        }
      }

      return false;
    }


    public bool LoadFromCollection(AssetBundleManager.BundleConfig collection)
    {
      return LoadFromCollection(collection.Name);
    }

    public bool LoadFromCurrentCollection()
    {
      return LoadFromCollection(CollectionIDName);
    }

    public bool LoadFromCollection(string collectionName)
    {
      AssetBundleManager manager = AssetBundleManager.Instance;
      tk2dSpriteCollectionData collection = manager.LoadCollection(collectionName);

      string spriteName = GetSpriteName();
      tk2dBaseSprite sprite = GetSprite();

      // The sprite id is checked first, so SetSprite is never called with a name the collection
      // lacks. OnLoad fires on success and on failure alike.
      bool res = (collection != null && collection.GetSpriteIdByName(spriteName) != -1 && sprite.SetSprite(collection, spriteName));

      return PostLoad(res);
    }

    public bool Reload()
    {
      tk2dBaseSprite sprite = GetSprite();
      string spriteName = GetSpriteName();
      // Reuses the sprite's current collection without loading one. A sprite whose Collection is
      // null is not guarded here.
      bool res = (sprite != null && sprite.Collection.GetSpriteIdByName(spriteName) != -1 && sprite.SetSprite(spriteName));

      return PostLoad(res);
    }

    /// <summary>
    /// This triggers the post load callback when a
    /// sprite has been loaded from a master bundle.
    /// </summary>
    protected bool PostLoad(bool result)
    {
      if (OnLoad != null)
      {
        OnLoad(this, result);
      }

      return result;
    }


  }
}
