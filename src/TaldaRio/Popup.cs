/*
 * A modal popup that opens through a coroutine, draws a dimming sprite behind itself, and closes
 * on the back button or on a touch that starts and ends outside its bounds. PreInit runs first to
 * set its name, its sorting depth from the shared popupZ counter, and the camera. Open then makes
 * stackable popups wait until no other popup or ad is showing, counts the popup in popupOpenCount
 * and adds it to openWidgetContainers. Close raises OnClosed once and fades the dim out, and OnDie
 * undoes the count.
 */
using static TaldaRio.Interpolator;
using TaldaRio.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TaldaRio
{
	public class Popup : WidgetContainer
	{
		public delegate void OnOpenDelegate(Popup self);

		public delegate void OnClosedDelegate(Popup self);

		public delegate void OnPreDestroyDelegate(Popup self);

		public OnOpenDelegate OnOpen;

		public OnClosedDelegate OnClosed;

		public OnPreDestroyDelegate OnPreDestroy;

		public string Tag;

		public bool isStackable;

		public bool VerticalPopup;

		/// <summary>
		/// A sorting depth shared by all popups. Each PreInit adds 1000, and the counter wraps once
		/// it reaches 30000.
		/// </summary>
		protected static int popupZ;

		/// <summary>
		/// Counts popups that finished DoOpen and have not yet died. Stackable popups wait while
		/// this count is above 0.
		/// </summary>
		public static int popupOpenCount;

		/// <summary>
		/// Set when the dim fade-out finishes, so that LateUpdate removes this popup from
		/// openWidgetContainers on the next frame.
		/// </summary>
		private bool removeFromContainersDeferred;

		/// <summary>
		/// Lets OnDie decrement popupOpenCount only for a popup that DoOpen counted.
		/// </summary>
		private bool countedOpen;

		/// <summary>
		/// True while the dim fades in. The back button and outside taps are ignored during this
		/// time.
		/// </summary>
		protected bool isOpening;

		/// <summary>
		/// Records that the current touch began outside the popup, so only a press and release that
		/// both happen outside close it.
		/// </summary>
		private bool isOutside;

		protected bool applyDim = true;

		private float defaultScale = 1f;

		public bool Closable = true;

		public tk2dCamera Cam
		{
			get;
			protected set;
		}

		public GameObject Dim
		{
			get;
			protected set;
		}

		protected override void OnAwake()
		{
			base.OnAwake();
			if (VerticalPopup)
			{
				NumbiesTemporalScaleFix();
			}
		}

		private void NumbiesTemporalScaleFix()
		{
			// On a 3:4 screen, both scale axes shrink by 0.13, for example from 1 to 0.87.
			if (GameController.Instance.CurrentScene.AspectRatio == ScreenAspectRatio.Ratio3X4)
			{
				Vector3 localScale = base.transform.localScale;
				base.transform.localScale = new Vector3(localScale.x - 0.13f, localScale.y - 0.13f, 1f);
			}
		}

		public override bool OnBackButtonPressed()
		{
			if (Closable && !isOpening)
			{
				Close();
			}
			// Returns true whether or not the popup closed.
			return true;
		}

		public override int GetContainerSortingOrder()
		{
			return defaultZ;
		}

		public static void ResetDepth()
		{
			popupZ = 0;
		}

		protected virtual NodeAction GetIntoTween()
		{
			// Sets the popup to zero scale first, so the elastic tween grows it to the scale
			// recorded in PreInit.
			base.transform.localScale = Vector3.zero;
			return new NodeActionScaleTo(0.8f, defaultScale, false)
			{
				Interpolator = new ElasticOut(0.6f)
			};
		}

		public virtual void IntroTween()
		{
			RunAction(GetIntoTween().OnFinish(delegate
			{
				IntroTweenFinished();
			}));
		}

		protected virtual void IntroTweenFinished()
		{
		}

		protected virtual NodeAction GetOutroTween()
		{
			return new NodeActionScaleTo(0.4f, 0f, false)
			{
				Interpolator = new ElasticIn(0.6f)
			};
		}

		public virtual void OutroTween()
		{
			NodeAction nodeAction = GetOutroTween();
			NodeActionInvoke nodeActionInvoke = new NodeActionInvoke(delegate
			{
				if (OnPreDestroy != null)
				{
					OnPreDestroy(this);
				}
			});
			NodeActionInvoke nodeActionInvoke2 = new NodeActionInvoke(delegate
			{
				UnityEngine.Object.Destroy(base.gameObject);
			});
			NodeActionSequence action = new NodeActionSequence(nodeAction, nodeActionInvoke, nodeActionInvoke2);
			// If the sequence cannot run, OnPreDestroy is raised and the object is destroyed at
			// once instead.
			if (!RunAction(action))
			{
				Debug.LogWarning(string.Format("Popup {0} failed to play outro so we will just destroy it.", base.name));
				if (OnPreDestroy != null)
				{
					OnPreDestroy(this);
				}
				UnityEngine.Object.Destroy(base.gameObject);
			}
		}

		public virtual void PreInit()
		{
			// For example, at 30000 the counter drops to 0 and then becomes 1000 for this popup.
			if (popupZ >= 30000)
			{
				popupZ -= 30000;
			}
			base.name = GetType().Name;
			popupZ += 1000;
			defaultZ = popupZ;
			// Only the x scale is recorded, and it serves as the uniform target of the intro
			// tween.
			defaultScale = base.gameObject.transform.localScale.x;
			UpdateSortingOrder();
			Cam = GameObject.Find("GameCamera").GetComponent<tk2dCamera>();
		}

		public virtual void Open()
		{
			GameController instance = GameController.Instance;
			if (instance != null)
			{
				instance.StartCoroutine(DoOpen());
			}
		}

		private IEnumerator DoOpen()
		{
			if (!HasDied && !IsClosing)
			{
				base.gameObject.GetOrAddComponent<BoxCollider2D>();
				// A stackable popup stays deactivated and is checked again every frame while
				// another counted popup or an ad is showing. Closing or dying during the wait
				// cancels the open.
				while (!HasDied && !IsClosing && isStackable && (popupOpenCount > 0 || AdController.Instance.ShowingAd()))
				{
					base.gameObject.SetActive(false);
					yield return null;
				}
				if (!HasDied && !IsClosing)
				{
					if (isStackable)
					{
						base.gameObject.SetActive(true);
					}
					popupOpenCount++;
					countedOpen = true;
					if (OnOpen != null)
					{
						OnOpen(this);
					}
					if (applyDim)
					{
						AddDim();
					}
					RegisterDelegates();
					// The popup is taken out of this list again by LateUpdate after the dim
					// fade-out, by DoClose when it is inactive, or by OnDie.
					openWidgetContainers.Add(this);
					SortContainers();
				}
			}
		}

		public bool IsClosing
		{
			get;
			private set;
		}

		public bool HasDied
		{
			get;
			private set;
		}

		public virtual void Close()
		{
			if (!IsClosing)
			{
				DoClose(false);
			}
		}

		private void DoClose(bool fromDestroy)
		{
			// Only the first call stops the open coroutine, marks the popup as closing, and raises
			// OnClosed once before clearing it.
			if (!IsClosing)
			{
				GameController instance = GameController.Instance;
				if (instance != null)
				{
					instance.StopCoroutine(DoOpen());
				}
				IsClosing = true;
				if (OnClosed != null)
				{
					OnClosed(this);
					OnClosed = null;
				}
			}
			if (!fromDestroy)
			{
				// An inactive or disabled popup is removed from the list and destroyed here
				// directly; an active one only starts its dim fade-out.
				if (!isActiveAndEnabled)
				{
					if (OnPreDestroy != null)
					{
						OnPreDestroy(this);
					}
					if (openWidgetContainers.Remove(this))
					{
						SortContainers();
					}
					Utils.Destroy(base.gameObject);
				}
				else if (applyDim)
				{
					RemoveDim();
				}
			}
			UnregisterDelegates();
		}

		protected override void OnDie()
		{
			HasDied = true;
			base.OnDie();
			// Passing true skips the destruction and dim branch; only the closing flag, OnClosed
			// and UnregisterDelegates run.
			DoClose(true);
			if (openWidgetContainers.Remove(this))
			{
				SortContainers();
			}
			if (countedOpen)
			{
				// Decrements with a floor of 0. When the count reaches 0, or is 30 or more, both
				// counters reset, so the next popup starts at depth 1000.
				popupOpenCount = Mathf.Max(0, popupOpenCount = popupOpenCount - 1);
				if (popupOpenCount == 0 || popupOpenCount >= 30)
				{
					popupZ = 0;
					popupOpenCount = 0;
				}
			}
			Resources.UnloadUnusedAssets();
		}

		protected virtual bool CheckOutside(Vector2 pos)
		{
			return !this.GetMaxBounds("DimFade").Contains2D(pos);
		}

		protected virtual void AddDim()
		{
			isOpening = true;
			// A dark grey at 60% opacity in a 1x1 texture, which is then stretched over the screen
			// extents.
			Color color = new Color(10f / 255f, 10f / 255f, 10f / 255f, 0.6f);
			Texture2D texture2D = new Texture2D(1, 1);
			texture2D.SetPixel(0, 0, color);
			texture2D.Apply();
			Dim = new GameObject("DimFade");
			Dim.transform.parent = base.transform;
			SpriteRenderer spriteRenderer = Dim.AddComponent<SpriteRenderer>();
			Rect rect = new Rect(0f, 0f, texture2D.width, texture2D.height);
			Sprite sprite = Sprite.Create(texture2D, rect, new Vector2(0.5f, 0.5f), 1f);
			spriteRenderer.sortingLayerName = base.gameObject.GetComponent<Renderer>().sortingLayerName;
			// Placed one order below the popup, so the dim draws just behind it.
			spriteRenderer.sortingOrder = defaultZ - 1;
			spriteRenderer.material.mainTexture = texture2D;
			spriteRenderer.sprite = sprite;
			Color color2 = spriteRenderer.color;
			// The dim starts fully transparent; the 0.4-second fade-in brings it up, and the end
			// of that fade clears isOpening.
			color2.a = 0f;
			spriteRenderer.color = color2;
			Dim.transform.position = new Vector3(0f, 0f, -1f);
			Dim.transform.localScale = new Vector3(Cam.ScreenExtents.width, Cam.ScreenExtents.height, 1f);
			Node node = Dim.AddComponent<Node>();
			NodeActionFadeIn nodeActionFadeIn = new NodeActionFadeIn(0.4f, null);
			node.RunAction(nodeActionFadeIn);
			nodeActionFadeIn.OnFinish(delegate
			{
				isOpening = false;
			});
		}

		private void RemoveDim()
		{
			if (Dim == null)
			{
				Debug.LogWarning("Popup has no dim, check dim!");
				return;
			}
			Node component = Dim.GetComponent<Node>();
			NodeActionFadeOut nodeActionFadeOut = new NodeActionFadeOut(0.4f, null);
			NodeActionInvoke nodeActionInvoke = new NodeActionInvoke(delegate
			{
				removeFromContainersDeferred = true;
			});
			NodeActionSequence action = new NodeActionSequence(nodeActionFadeOut, nodeActionInvoke);
			component.RunAction(action);
		}

		public virtual void LateUpdate()
		{
			if ((bool)Dim)
			{
				Vector3 lossyScale = base.transform.lossyScale;
				if (lossyScale.x > 0f)
				{
					Vector3 lossyScale2 = base.transform.lossyScale;
					if (lossyScale2.y > 0f)
					{
						// Dividing by the popup's world scale keeps the dim covering the screen
						// extents while the popup itself is scaled. The step is skipped when
						// either axis is 0 or less, which includes the zero-scale start of the
						// intro.
						Dim.transform.localScale = new Vector3(Cam.ScreenExtents.width / base.transform.lossyScale.x, Cam.ScreenExtents.height / base.transform.lossyScale.y, 1f);
					}
				}
				// Keeps the dim centred on the camera at its own z.
				Dim.transform.position = new Vector3(Cam.transform.position.x, Cam.transform.position.y, Dim.transform.position.z);
			}
			if (removeFromContainersDeferred)
			{
				removeFromContainersDeferred = false;
				if (openWidgetContainers.Remove(this))
				{
					SortContainers();
				}
			}
			if (!CheckInputs())
			{
				return;
			}
			// Only the first touch is read, and outside taps are ignored until the dim has faded
			// in.
			if (Input.touchCount >= 1 && Closable && !isOpening)
			{
				Touch touch = Input.GetTouch(0);
				switch (touch.phase)
				{
				case TouchPhase.Began:
				{
					Vector3 vector2 = Camera.main.ScreenToWorldPoint(touch.position);
					Vector2 pos2 = new Vector2(vector2.x, vector2.y);
					if (CheckOutside(pos2))
					{
						isOutside = true;
					}
					break;
				}
				case TouchPhase.Ended:
				{
					Vector3 vector = Camera.main.ScreenToWorldPoint(touch.position);
					Vector2 pos = new Vector2(vector.x, vector.y);
					if (CheckOutside(pos))
					{
						if (isOutside)
						{
							Close();
						}
					}
					else
					{
						// Releasing inside clears the flag, so a touch that moves back in does not
						// close the popup.
						isOutside = false;
					}
					break;
				}
				}
			}
		}

		protected virtual void RegisterDelegates()
		{
		}

		protected virtual void UnregisterDelegates()
		{
		}
	}
}
