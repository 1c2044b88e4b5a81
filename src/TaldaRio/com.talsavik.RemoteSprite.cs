/*
 * Shows an image fetched through the game's DownloadController as a child sprite, fitted into the
 * size this node had at Awake. A spinner, found as a child or instantiated from project settings,
 * is shown while the download runs. The completion callback removes any earlier downloaded sprite,
 * then scales the new one and gives it this node's sorting layer and order. It can also hide the
 * node's own tk2d sprite. Once the node has died, a late callback only reports failure.
 */
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio
{
	public class RemoteSprite : Node
	{
		public bool HideOriginalSprite = true;
		public DownloadController.CacheType CacheType = DownloadController.CacheType.ExpireTime;
		public object Cachevalue = 3600;
		public bool UniformScale = true;

		private bool AlreadyDead;
		private SpriteRenderer spriteRenderer;

		private Spinner spinner;
		public ProjectSettings.SpinnerType Spinner;
		public float SpinnerScale = 1f;

		/// <summary>
		/// Bounds size taken at Awake, before any downloaded sprite exists; each later image is
		/// fitted into this box.
		/// </summary>
		private Vector3 initialBounds;
		private float initialAspectRatio;
		
		protected override void OnAwake()
		{
			base.OnAwake();
			spinner = this.GetChildWidget<Spinner>("Spinner");
			if(spinner == null && Spinner != ProjectSettings.SpinnerType.None)
			{
				var spinnerObj = (GameObject)Object.Instantiate(ProjectSettings.GetSpinner(Spinner));
				spinnerObj.transform.parent = this.transform;
				spinnerObj.transform.localScale = Vector3.one * SpinnerScale;
				spinnerObj.transform.localPosition = Vector3.zero;
				spinner = spinnerObj.GetComponent<Spinner>();
				spinnerObj.SetSortingLayerRecursively(this.GetSortingLayer());
				// One sorting order above this node, so the spinner draws over the placeholder.
				spinnerObj.SetSortingOrderRecursively(this.GetSortingOrder() + 1);
			}
			initialBounds = this.GetBounds().size;
			initialAspectRatio = initialBounds.x / initialBounds.y;
			if(spinner != null) {
				spinner.Stop();
				spinner.SetActive(false);
			}
		}

		public void SetSprite(string remoteResource, System.Action<bool> onFinished = null)
		{
			if (spinner != null) {
				spinner.SetActive(true);
				spinner.Play();
			}

			var dc = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.GetInstance().DownloadController;
			dc.DownloadImage(remoteResource, CacheType, Cachevalue, (bool success, Texture2D texture) =>
			{
				if (spinner != null) {
					spinner.Stop();
					spinner.SetActive(false);
				}

				// Nothing is attached to a dead node, but the caller still gets its callback.
				if (AlreadyDead)
				{
					if (onFinished != null) onFinished(false);
					return;
				}
				Clear();

				if (success && texture != null)
				{
					spriteRenderer = RenderUtils.CreateSpriteFromTexture(texture) as SpriteRenderer;
					spriteRenderer.transform.parent = this.transform;
					spriteRenderer.transform.localPosition = Vector3.zero;
					spriteRenderer.transform.localRotation = Quaternion.Euler(0, 0, 0);
					if (UniformScale)
					{
						Vector2 vec = new Vector2(texture.width, texture.height);
						float aspectRatio = vec.x / vec.y;
						float newX;
						float newY = 0;
						if (initialAspectRatio < aspectRatio)
						{
							newY = initialBounds.y;
							newX = newY * initialAspectRatio;
						}
						else
						{
							newX = initialBounds.x;
							newY = newX / initialAspectRatio;
						}
						// Both branches rebuild the stored bounds, so the factor is the smaller
						// ratio of bounds to texture pixels. Bounds of 4×4 and a 200×100 texture
						// give min(0.02, 0.04) = 0.02 on both axes.
						var scale = Mathf.Min(vec.x > 0 ? newX / vec.x : 0, vec.y > 0 ? newY / vec.y : 0);
						spriteRenderer.transform.localScale = new Vector3(scale, scale, 1);
					}
					else
					{
						spriteRenderer.transform.localScale = Vector3.one;
					}
					spriteRenderer.sortingLayerName = gameObject.GetSortingLayer();
					spriteRenderer.sortingOrder = gameObject.GetSortingOrder();
					
					ConditionalHideOriginal();

					if (onFinished != null) onFinished(true);
				}
				else
				{
					Debug.LogWarning(":RemoteSprite: Failed to download sprite");
					if (onFinished != null) onFinished(false);
				}
			});
		}

		protected override void OnDie()
		{
			base.OnDie();
			AlreadyDead = true;
		}

		public void ConditionalHideOriginal()
		{
			if (HideOriginalSprite)
			{
				var sprite = gameObject.GetComponent<tk2dBaseSprite>();
				if (sprite != null)
					sprite.SetVisible(false);
			}
		}

		public void Clear()
		{
			// The original tk2d sprite is shown again only when a downloaded sprite was actually
			// removed.
			if (spriteRenderer != null)
			{
				Destroy(spriteRenderer.gameObject);
				Destroy(spriteRenderer);
				
				// at least toggle back for original tk2dBaseSprite
				if (HideOriginalSprite)
				{
					var sprite = gameObject.GetComponent<tk2dBaseSprite>();
					if (sprite != null)
						sprite.SetVisible(true);
				}
			}
		}
	}
}
