using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TaldaRio;
using TaldaRio.Extensions;
using Sfs2X.Util;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using Sfs2X.Logging;

namespace TaldaRio {
/// <summary> Type: Singleton - Manages a Generic Loading Screen for the game </summary>
public class LoadingSreenManager : PersistentSingleton<LoadingSreenManager, ShowInHierarchyNoSpawn> {
	/// <summary> Gets the sprite used for LoadingScreenSprite </summary>
	public tk2dSprite SpriteLoadingScreen { get; private set; }
	/// <summary> Gets remote sprite used for LoadingScreenSprite </summary>
	public RemoteSprite RemoteSpriteLoadingScreen { get; private set; }
	/// <summary> Gets the label used for LoadingTips (above loading bar) </summary>
	public tk2dTextMesh LabelLoadingTips { get; private set; }
	/// <summary> Gets the label used for LoadingPercentage (next to loading bar)</summary>
	public tk2dTextMesh LoadingProgressLabel { get; private set; }
	/// <summary> Gets the progress bar used by this manager </summary>
    public ProgressBar LoadingProgress { get; private set; }
	/// <summary> Gets a bool indicating if the loading screen is currently visible </summary>
	public bool Showing { get; private set; }
	
	/// <summary> The node containing all the components </summary>
	private Node node;
	/// <summary> The list for possible loading tips </summary>
	private List<string> LoadingTips;

	/// <summary> Shaders needed for dynamic theming. </summary>
	private CustomShader.CustomParam loadingTipFill, loadingTipBackground, progressLabelFill, progressLabelBackground;
	/// <summary> The config which controls the theme behind the loading screen. </summary>
	private LoadingStyleConfig config;
	/// <summary> True if loading screen requires a spirte collection </summary>
	private bool usesCollection;
	/// <summary> Counts hide requests so a pending remote show can tell it was superseded </summary>
	private int hideCount;

	/// <summary> Do not use directly, always use <see cref="PersistentSingleton.Instance"/> &lt;LoadingSreenManager>() </summary>
	public LoadingSreenManager() { }

	/// <summary> Called on awake </summary>
	protected override void OnAwake() {
		base.OnAwake();
		// Node lookups below depend on the child names LoadingScreen, LoadingTips,
		// LoadingProgressLabel and LoadingProgress existing under this object.
		node = this.GetOrAddComponent<Node>();
		SpriteLoadingScreen = node.GetChildSprite("LoadingScreen");
		RemoteSpriteLoadingScreen = SpriteLoadingScreen.GetOrAddComponent<RemoteSprite>();
		RemoteSpriteLoadingScreen.UniformScale = false;
		RemoteSpriteLoadingScreen.CacheType = DownloadController.CacheType.Version;
		LabelLoadingTips = node.GetChildLabel("LoadingTips");
		LoadingProgressLabel = node.GetChildLabel("LoadingProgressLabel");

		CustomShader cs = LabelLoadingTips.GetComponent<CustomShader>();
		// The shader params stay null when a label has no CustomShader. SetLoadingScreen uses them
		// without checking, so both labels need one.
		if (cs) {
			loadingTipFill = cs.SetParam(new CustomShader.CustomParam("_fontColor", CustomShader.ParamType.Color, Color.black));
			loadingTipBackground = cs.SetParam(new CustomShader.CustomParam("_secondColor", CustomShader.ParamType.Color, Color.gray));
		}
		cs = LoadingProgressLabel.GetComponent<CustomShader>();
		if (cs) {
			progressLabelFill = cs.SetParam(new CustomShader.CustomParam("_fontColor", CustomShader.ParamType.Color, Color.black));
			progressLabelBackground = cs.SetParam(new CustomShader.CustomParam("_secondColor", CustomShader.ParamType.Color, Color.gray));
		}

		LoadingProgress = node.GetChildWidget<ProgressBar>("LoadingProgress");

		LoadingTips = new List<string>();
		// Setting the sorting layer
		this.gameObject.SetSortingLayerRecursively("Top");
	}
	/// <summary> Called when object is first started </summary>
	protected override void OnStart() {
		base.OnStart();

		LoadingProgress.SetProgress(0, false);
		// The screen starts hidden with an empty bar. Show turns it back on.
		this.gameObject.SetActive(false);
	}

	protected override void OnTravelToSceneCompleted(string prevScene, string newScene) {
		base.OnTravelToSceneCompleted(prevScene, newScene);

		// check if visible and shouldnt be, then hide.
		if (this.gameObject.IsActive() && !GameController.Instance.CurrentScene.IsGame) {
			Show(false, animate: true);
		}
	}

	private void UpdateLoadingTips() {
		// Tips are looked up only while the list is empty. After the first non-empty lookup, newly
		// loaded locale strings are not picked up.
		if (LoadingTips == null || LoadingTips.Count == 0) {
			LoadingTips = Locales.Instance.GetMatching(new Wildcard("LoadingScreen.Tips.*", RegexOptions.IgnoreCase));
		}
	}
	public string GetLoadingTip() {
		UpdateLoadingTips();
		return LoadingTips.PickRandom();
	}
	/// <summary> Applies the style of the given config to the loading screen </summary>
	public void SetLoadingScreen(LoadingStyleConfig loadingConfig) {
		config = loadingConfig;
		usesCollection = false;
		// A collection name takes priority over a remote sprite. With a collection set, Show never
		// downloads anything.
		if (!string.IsNullOrEmpty(config.CollectionName)) {
			usesCollection = true;
			tk2dSpriteCollectionData sprCol = tk2dSystem.LoadResourceByName<tk2dSpriteCollectionData>(config.CollectionName);
			if (sprCol) {
				SpriteLoadingScreen.transform.localScale = new Vector3(config.Scale, config.Scale, 1);
				SpriteLoadingScreen.SetSprite(sprCol, "Loading");
			} else {
				Debug.LogWarning(string.Format(":LoadingScreen: Could not set null collection {0}", config.CollectionName));
			}
			// This clears the remote image so it does not draw on top of the atlas sprite.
			RemoteSpriteLoadingScreen.Clear(); // we dont want to use remote sprite and the atlas sprite!
		} else if (string.IsNullOrEmpty(config.RemoteSpriteResource)) {
			// we dont have a sprite collection ref or a remote resource
			Debug.LogWarning(string.Format(":LoadingScreen: We need atleast a collection ref or a remote resource to function!"));
		}
		// progress color
		LoadingProgress.SetFillColor(config.PrimaryColor);
		LoadingProgress.SetBackColor(config.SecondaryColor);

		// tips font
		loadingTipFill.SetColorVal(config.FontStyle.FontColor, true);
		loadingTipBackground.SetColorVal(config.FontStyle.ShadowColor, true);
		
		// progress text font
		progressLabelFill.SetColorVal(config.FontStyle.FontColor, true);
		progressLabelBackground.SetColorVal(config.FontStyle.ShadowColor, true);
	}
	/// <summary> Shows a generic loading screen.  </summary>
	/// <param name="show">If false, then the loading screen will hide</param>
	/// <param name="onShow">The call back when the loading screen is shown, called with true once shown, or false if the remote sprite could not be set.</param>
	/// <param name="animate">If true, the loading screen will animate the show or hide</param>
	public void Show(bool show, Action<bool> onShow = null, bool animate = true) {
		if (!show) { hideCount++; }
		int hidesAtRequest = hideCount;
		Action doShow = delegate() {
			Showing = show;
			if (animate) {
				node.ShowNode(show, 0.5f, null, !show ? (Interpolator.BaseInterpolatorFunc) Interpolator.Exp10Out : new Interpolator.BackOut(1.70158f));
			} else {
				node.SetActive(show);
			}
			// Update progress to be 0 and set tip .. if show is true, we can fire callback
			UpdateProgress(0f);
			if (show) {
				SetRandomTip();
				if (onShow != null) { onShow(true); }
			}
		};

		// Hiding, or showing with a collection, happens at once. Showing a remote sprite waits for
		// the download, so the screen never appears without its image.
		if (usesCollection || !show) {
			doShow();
		} else {
			SpriteLoadingScreen.transform.localScale = new Vector3(ScreenUtils.GetLoadingScreenSizeMultiplier(), ScreenUtils.GetLoadingScreenSizeMultiplier(), 1);
			RemoteSpriteLoadingScreen.CacheType = config.RemoteSpriteCacheType;
			// On failure the screen stays hidden and onShow gets false. onShow is never called
			// when hiding.
			RemoteSpriteLoadingScreen.SetSprite(config.RemoteSpriteResource, (success) => {
				if (hidesAtRequest != hideCount) { return; }
				if (success) {
					doShow();
				} else if (onShow != null) { onShow(false); }
			});
		}
	}
	/// <summary> Sets the tips label to a random tip... Or disables the tips label </summary>
	private void SetRandomTip() {
		var tip = GetLoadingTip();
		if (!string.IsNullOrEmpty(tip)) {
			// enable label only if we have a tip
			LabelLoadingTips.SetActive(true);
			LabelLoadingTips.text = tip;
		} else {
			LabelLoadingTips.SetActive(false); // else disable
		}
	}
    /// <summary> Updates the progress bar and percentage label next to progress bar  </summary>
    /// <param name="progress">Value ranging from [0.0f, 1.0f] if out of range, it will be capped to be within that range</param>
    public void UpdateProgress(float progress) {
	  // For example, 1.4 shows as full and -0.2 shows as empty.
	  progress = Mathf.Clamp01(progress);
      LoadingProgress.SetProgress(progress, false);
      LoadingProgressLabel.text = progress.Percentage();
    }
}
}
