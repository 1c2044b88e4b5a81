/*
 * Serializable style for the loading screen, exposed through Hashable under "loading". It covers a
 * nested font style, a remote sprite resource and collection name, two colors, a cache type and a
 * scale.
 */
using System;

using UnityEngine;

namespace TaldaRio
{
  [Serializable]
  [Name("loading")]
  public class LoadingStyleConfig : Hashable
  {
    [Tooltip("Font style")]
    [HashableField("font_style")]
    public FontStyleConfig FontStyle;

    [Tooltip("RemoteSprite Resource")]
    [HashableField("remote_sprite_resource")]
    public string RemoteSpriteResource;

    [Tooltip("Collection Name")]
    [HashableField("collection_name")]
    public string CollectionName;

    [Tooltip("Primary color for the loading screen")]
    [HashableField("primary_color")]
    public Color PrimaryColor = Color.white;

    [Tooltip("Secondary color for the loading screen")]
    [HashableField("secondary_color")]
    public Color SecondaryColor = Color.gray;

    [Tooltip("RemoteSprite CacheType")]
    [HashableField("remote_sprite_cache_type", DownloadController.CacheType.Version)]
    public DownloadController.CacheType RemoteSpriteCacheType = DownloadController.CacheType.Version;

    [Tooltip("Scale")]
    [HashableField("scale", 2f)]
    public float Scale = 2.0f;
  }
}
