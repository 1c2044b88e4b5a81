/*
 * Base component for scene nodes: it routes Unity lifecycle messages to overridable hooks and then
 * to post-event delegates, and adds name-based widget lookup, timed actions, CDN image loading and
 * popups. RunAction stores and starts an action and registers the node with the current scene.
 * UpdateActions advances actions by the shared Slomo factor, drops finished ones, and takes the
 * node off the scene once none remain. Popups load in a coroutine, and the static _loadingPopups
 * list records pending type-and-tag requests so open, close and lookup calls see loads in flight.
 * Server listeners use the GameClient fetched in OnAwake.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Sfs2X.Entities.Data;
using TaldaRio.Extensions;

namespace TaldaRio
{
	public partial class Node : MonoBehaviour
	{
		#region wrapper to match cocos2d  nodes
		/// <summary>
		/// Global time factor applied to every node's action updates; UpdateActions multiplies each
		/// frame's delta by it, so 0.5 runs actions at half speed. The static constructor starts it
		/// at 1.
		/// </summary>
		public static float Slomo { get; private set; }

		static Node()
		{
			Slomo = 1f;
		}

		/// <summary>
		/// A request made while Transition.IsTransitioning is true is dropped, not queued, so the
		/// factor keeps its old value until it is set again after the transition.
		/// </summary>
		public static void SetSlomo(float slomo)
		{
			if(!Transition.IsTransitioning)
			{
				Slomo = slomo;
			}
		}
		
		/// <summary>
		/// Scale the node treats as its normal size: taken from localScale in OnAwake during play,
		/// and replaced by UpdateScale.
		/// </summary>
		[HideInInspector]
		public Vector3 DefaultScale;
		
		/// <summary>
		/// A 3D body has collision detection toggled and is woken or put to sleep; a 2D body is
		/// only woken or put to sleep, with no detection flag changed. When a body is absent, that
		/// part is skipped.
		/// </summary>
		public virtual void SetCollisions(bool enable)
		{
			if (rigidbody != null)
			{
				rigidbody.detectCollisions = enable;
				if (enable)
				{
					rigidbody.WakeUp();
				}
				else
				{
					rigidbody.Sleep();
				}
			}
			
			if (rigidbody2D != null)
			{
				if (enable)
				{
					rigidbody2D.WakeUp();
				}
				else
				{
					rigidbody2D.Sleep();
				}
			}
		}

		public virtual bool HasCollisions()
		{
			// A 3D body counts while it is awake or still detecting collisions, so a sleeping body
			// with detectCollisions true still returns true; a 2D body counts only while awake.
			return (rigidbody != null && (!rigidbody.IsSleeping() || rigidbody.detectCollisions)) || (rigidbody2D != null && !rigidbody2D.IsSleeping());
		}
		
		/// <summary>
		/// Actions owned by this node. RunAction creates the list on first use, so it is null until
		/// then, and every access below checks for that.
		/// </summary>
		public List<NodeAction> RunningActions;

        /// <summary>
        /// Raised after the matching overridable hook has run, so outside code can observe the
        /// lifecycle without subclassing.
        /// </summary>
        public System.Action<Node> OnPostAwake;
        public System.Action<Node> OnPostStart;
        public System.Action<Node> OnPostDie;
        public System.Action<Node, bool> OnPostActivate;
        public System.Action<Node, bool> OnPostVisilibity;

		public Scene CurrentScene
		{
			get 
			{
				return GameController.GetCurrentScene();
			}
		}
		
		public bool IsActive
		{
			get
			{
				return ComponentExt.IsActive(this);
			}
		}
		
		public bool IsActiveInHierarchy
		{
			get
			{
				return gameObject.activeInHierarchy;
			}
		}

        /// <summary>
        /// Snapshot of the transform taken in Awake after OnAwake; the Vector2 variants drop z. The
        /// private setters keep these values fixed for the node's lifetime.
        /// </summary>
        public Vector2 InitialPosition { get; private set; }
        public Vector3 InitialPosition3 { get; private set; }
        public Vector2 InitialPositionAbsolute { get; private set; }
        public Vector3 InitialPositionAbsolute3 { get; private set; }
        public Vector2 InitialScale { get; private set; }
        public Quaternion InitialRotation { get; private set; }
        public Quaternion InitialRotationAbsolute { get; private set; }
        /// <summary>
        /// The show/hide animation last started by ShowNode, kept so that a new call can stop it
        /// before starting another.
        /// </summary>
        private NodeAction showHideAnim;
        #endregion

        #region NodeComposition
        protected GameClient gameClient;
        /// <summary>
        /// Pending popup requests as type-name and tag pairs, shared by all nodes. An entry lives
        /// from OpenPopup until its coroutine opens or abandons the popup, or until ClosePopup
        /// removes it.
        /// </summary>
        private static readonly List<PopupTag> _loadingPopups = new List<PopupTag> ();
        /// <summary>
        /// Image downloads in flight across all nodes. DownloadImage raises it when it starts a
        /// request, and the download callback lowers it on success or failure.
        /// </summary>
        protected static int activeDownloads = 0;
        /// <summary>
        /// Passed to the sorting update by UpdateSortingOrder; it is 0 unless a subclass changes
        /// it.
        /// </summary>
        protected int defaultZ = 0;
        protected static List<WidgetContainer> openWidgetContainers = new List<WidgetContainer> (8);
        #endregion

        #region Methods

        #region Overrided
        /// <summary>
        /// Overrided methods
        /// </summary>
		public void Awake()
        {
			// OnAwake runs first so that a subclass, and the gameClient lookup, are set up before
			// the initial transform is recorded and before OnPostAwake sees the node. Awake runs
			// as soon as the component exists, so a delegate assigned afterwards is not called for
			// this event.
			OnAwake();
            InitialPosition = this.transform.localPosition;
            InitialPositionAbsolute = this.transform.position;
            InitialPosition3 = this.transform.localPosition;
            InitialPositionAbsolute3 = this.transform.position;
            InitialScale = this.transform.localScale;
			InitialRotation = this.transform.localRotation;
            InitialRotationAbsolute = this.transform.rotation;

            if (OnPostAwake != null)
            {
                OnPostAwake(this);
            }
		}
		
		public void Start()
		{
			OnStart();

            if (OnPostStart != null)
            {
                OnPostStart(this);
            }
		}
		
		public void OnDestroy()
		{
            // Actions are stopped, and the node leaves the scene if any were running, before OnDie
            // runs; OnPostDie is raised last.
            StopAllActions();
            OnDie();

            if (OnPostDie != null)
            {
                OnPostDie(this);
            }
		}
		
		public void OnValidate()
		{
			// Unity calls OnValidate in the editor when inspector values change; it is forwarded
			// to the overridable hook.
			OnEditorChanged();
		}
		
		public void OnEnable()
		{
			// The hook runs before OnPostActivate, so listeners see the node after the subclass
			// has reacted.
			OnActiveChanged(true);

            if (OnPostActivate != null)
            {
                OnPostActivate(this, true);
            }
		}
		
		public void OnDisable()
		{
			OnActiveChanged(false);

            if (OnPostActivate != null) 
            {
                OnPostActivate (this, false);
            }
		}
		
		protected virtual void OnAwake()
		{
			// Outside play mode gameClient stays unset and DefaultScale is not captured, which is
			// why ClearServerListeners checks gameClient for null.
			if (Application.isPlaying)
			{
                gameClient = PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance;
				DefaultScale = gameObject.transform.localScale;
			}
		}

        protected virtual void OnStart()
        {
            // Subclasses register their server listeners here, so listeners are bound only once
            // the node has started; OnDie removes them.
            RegisterServerCommands();
        }
		
		protected virtual void OnDie()
		{
            // Listeners are cleared by node rather than by name, so a subclass need not track its
            // own subscriptions.
            StopAllActions();
            ClearServerListeners();
		}
		
		protected virtual void OnEditorChanged()
		{
		}
		
		protected virtual void OnActiveChanged(bool bEnable)
		{
		}
		
		public void OnBecameInvisible()
		{
			// Unity raises these when a renderer on this object leaves or enters any camera's
			// view; the hook runs before OnPostVisilibity.
			OnVisibilityChanged(false);

            if (OnPostVisilibity != null)
            {
                OnPostVisilibity(this, false);
            }
		}
		
		public void OnBecameVisible()
		{
			OnVisibilityChanged(true);

            if (OnPostVisilibity != null)
            {
                OnPostVisilibity(this, true);
            }
		}
		
		protected virtual void OnVisibilityChanged(bool visible)
		{
		}
        #endregion

        #region Core

        // Register server commands in inheritors
        protected virtual void RegisterServerCommands()
        {
        }

        // Obtain reference to shouter
        public T GetShouter<T>() where T : IShouter
        {
            return gameClient.GetShouter<T>();
        }

        // Obtain reference to animation manager
        public T GetAnimManager<T>() where T : IAnimationManager
        {
            return gameClient.GetAnimManager<T>();
        }

        // Subscribe to server commands
        protected void SubscribeToServerEvent(string name, Action<ServerCommand> handler)
        {
            // Listeners are keyed by this node and the command name, so UnsubscribeToServerEvent
            // can drop one by name and ClearServerListeners can drop all of them.
            gameClient.RegisterServerListener(this, name, handler);
        }

        protected void SubscribeToServerExtension(string name, Action<ISFSObject> handler)
        {
            // The wrapper hands the handler only the params entry of the SmartFox event; the as
            // cast yields null when that entry is not an ISFSObject.
            gameClient.RegisterServerListener(this, name, (command) =>
            {
                handler(command.SmartFoxEvent.Params["params"] as ISFSObject);
            });
        }

        // Unsubscribe from specific event
        protected void UnsubscribeToServerEvent(string name)
        {
            gameClient.UnregisterServerListener(this, name);
        }

        // Unsubscribe from all events
        public virtual void ClearServerListeners()
        {
            if (gameClient != null)
            {
                gameClient.UnregisterServerListener(this);
            }
        }
        #endregion
        // Update scale
        public void UpdateScale(Vector3 scale)
		{
			// The value is stored as the new default before it is applied, so code reading
			// DefaultScale later sees the same value as the transform.
			DefaultScale = scale;
			gameObject.transform.localScale = DefaultScale;
		}

        #region GetWidget
        #region Access widgets
        #region Absolute widgets
        // ActionScript-like style access to GameObject directly under the root GameObject
        public Transform GetTransform(string targetTransform)
        {
            // All getters in this group go through GetWidget. It searches the whole scene by name
            // with GameObject.Find rather than only this node's hierarchy; Find returns only
            // active objects, and when names repeat it returns one of the matches.
            return GetWidget<Transform>(targetTransform);
        }

        public GameObject GetGameObject(string targetGameObject)
        {
            var target = GetWidget<Transform>(targetGameObject);
            return target ? target.gameObject : null;
        }

        // ActionScript-like style access to widgets directly under the root GameObject
        public tk2dBaseSprite GetBaseSprite(string sprite)
        {
            return GetWidget<tk2dBaseSprite>(sprite);
        }

        public tk2dSprite GetSprite(string sprite)
        {
            return GetWidget<tk2dSprite>(sprite);
        }

        public tk2dSlicedSprite GetSlicedSprite(string sprite)
        {
            return GetWidget<tk2dSlicedSprite>(sprite);
        }

        public Button GetButton(string button)
        {
            return GetWidget<Button>(button);
        }

        public CheckBox GetCheckBox(string checkBox)
        {
            return GetWidget<CheckBox>(checkBox);
        }

        public tk2dTextMesh GetLabel(string label)
        {
            return GetWidget<tk2dTextMesh>(label);
        }

        public Avatar GetAvatar(string avatar)
        {
            return GetWidget<Avatar>(avatar);
        }

        public Node GetNode(string node)
        {
            return GetWidget<Node>(node);
        }

        public ParticleEmitter GetParticleEmitter(string targetParticleEmitter)
        {
            return GetWidget<ParticleEmitter>(targetParticleEmitter);
        }

        public T GetWidget<T>(string widgetName) where T : Component
        {
            T tObject = null;
            // A null result covers both a missing object and an object without a T component.
            var go = GameObject.Find(widgetName);
            if (go != null)
            {
                tObject = go.GetComponent<T>();
            }

            return tObject;
        }
        #endregion

        #region Relative Widgets
        // Access to direct descendents of widgets in the scene
        public Transform GetChildTransform(string transform)
        {
            return GetChildWidget<Transform>(transform);
        }

        public GameObject GetChildGameObject(string gameObject)
        {
            return GetChildWidget<Transform>(gameObject).NullChain(t => t.gameObject);
        }

        public tk2dSprite GetChildSprite(string sprite)
        {
            return GetChildWidget<tk2dSprite>(sprite);
        }

        public tk2dSlicedSprite GetChildSlicedSprite(string sprite)
        {
            return GetChildWidget<tk2dSlicedSprite>(sprite);
        }

        public tk2dBaseSprite GetChildBaseSprite(string sprite)
        {
            return GetChildWidget<tk2dBaseSprite>(sprite);
        }

        public Button GetChildButton(string button)
        {
            return GetChildWidget<Button>(button);
        }

        public CheckBox GetChildCheckBox(string checkBox)
        {
            return GetChildWidget<CheckBox>(checkBox);
        }

        public Label GetChildPsLabel(string label)
        {
            return GetChildWidget<Label>(label);
        }

        public tk2dTextMesh GetChildLabel(string label)
        {
            return GetChildWidget<tk2dTextMesh>(label);
        }

        public Avatar GetChildAvatar(string avatar)
        {
            return GetChildWidget<Avatar>(avatar);
        }

        public Node GetChildNode(string node)
        {
            return GetChildWidget<Node>(node);
        }
        
        public ParticleEmitter GetChildParticleEmitter(string targetParticleEmitter)
        {
            return GetChildWidget<ParticleEmitter>(targetParticleEmitter);
        }
        
        public T GetChildWidget<T>(string widgetName) where T : Component
        {
            // Child lookups search beneath this node's GameObject unless another parent is given.
            return this.GetChildWidget<T>(widgetName, gameObject);
        }

        public T GetChildWidget<T>(string widgetName, Component parent) where T : Component
        {
            return this.GetChildWidget<T>(widgetName, parent.GetGameObjectSafe());
        }
        
        public T GetChildWidget<T>(string widgetName, GameObject parent) where T : Component
        {
            T tObject = null;
            GameObject go = null;

            // FindChild first resolves a direct child by name or slash path; the slower
            // depth-first search below runs only when that fails.
            var child = parent.transform.FindChild(widgetName);
            if (child)
            {
                go = child.gameObject;
            }
            
            if (!go)
            {
                // Example: for the name Icon in Panel/Row/Icon, FindChild on Panel fails because
                // Icon is a grandchild, and the recursive search then reaches Row and finds Icon
                // beneath it.
                go = GetFirstChildByNameRecursive(parent, widgetName);
            }
            
            if (go != null)
            {
                // The object is chosen by name alone. If it has no T component the result is null,
                // even when a deeper object with the same name has one.
                tObject = go.GetComponent<T>();
            }

            return tObject;
        }
        #endregion

        /// <summary>
        /// Gets the child components of the given type.
        /// </summary>
        /// <returns>The children components</returns>
        public List<T> GetAllChildrenWidget<T>(GameObject parent) where T : Component
        {
            return GetAllChildrenWidget<T>(parent, false);
        }

        public List<T> GetAllChildrenWidgetRecursive<T>(GameObject parent) where T : Component
        {
            return GetAllChildrenWidgetRecursive<T>(parent, false);
        }

        /// <summary>
        /// Helper in identifying children by name recursively
        /// </summary>
        /// <returns>The GameObject of the first GameObject identified with the name</returns>
        private static GameObject GetFirstChildByNameRecursive(GameObject gameObject, string childName)
        {
            // Searches depth first in transform order: each child is checked by name, and when it
            // is not the match its whole subtree is searched before the next sibling, so the first
            // hit in that order is returned.
            GameObject returnValue = null;

            // First handle this GameObject
            var child = gameObject.transform.FindChild(childName);
            if (child)
            {
                returnValue = child.gameObject;
            }

            // For every child passed to us that is not a match,
            // search the entire child hierarchy.
            if (!returnValue)
            {
                foreach (Transform eachChild in gameObject.transform)
                {
                    returnValue = (eachChild.gameObject.name == childName) ? eachChild.gameObject : GetFirstChildByNameRecursive(eachChild.gameObject, childName);
                    if (returnValue)
                    {
                        break;
                    }
                }
            }

            return returnValue;
        }
        #endregion
        
        #endregion
        #region CDN Image download

        protected static int PendingDownloads ()
        {
            // Reads the shared activeDownloads counter, so the count includes downloads started by
            // any node.
            return activeDownloads;
        }

        public void DownloadImage(string url, GameObject imgHolder, DownloadController.CacheType cacheType = DownloadController.CacheType.ExpireTime, object cacheValue = null, Vector2 size = default(Vector2), Action<bool, GameObject> OnCompleted = null)
        {
            // An inactive node or a missing holder ends at once with OnCompleted(false, null) and
            // never touches the download counter.
            if (imgHolder == null || !IsActive)
            {
                if (OnCompleted != null)
                {
                    OnCompleted(false, null);
                }
                return;
            }

            var downloader = GameController.GetInstance().DownloadController;

            Vector2 prevScale = imgHolder.transform.localScale;
            float prevRatio;

            // The aspect ratio is taken before the download replaces the holder's content. With a
            // mesh it is the mesh's width-to-height ratio times the scale's ratio; for example, a
            // 1x1 mesh at scale (2, 1) gives 2.
            Mesh mesh = imgHolder.GetComponent<MeshFilter>().NullChain(f => f.sharedMesh);
            if (mesh != null)
            {
                Bounds bounds = mesh.bounds;
                prevRatio = bounds.size.x / bounds.size.y;
                prevRatio *= prevScale.x / prevScale.y;
            }
            else
            {
                // World-space renderer bounds already include scale, so no scale factor is applied
                // on this path.
                prevRatio = imgHolder.renderer.bounds.size.x / imgHolder.renderer.bounds.size.y;
                Debug.LogWarning(imgHolder.name + " should already contain a MeshFilter", gameObject);
            }

            if (cacheValue == null)
            {
                // A null cacheValue becomes 3600 and is passed with whichever cacheType was given.
                cacheValue = 3600; //1 HOUR
            }

            // The counter rises before the request and falls at the end of the callback on both
            // paths, so PendingDownloads returns zero only after every started callback has run.
            activeDownloads++;

            downloader.DownloadImage(url, cacheType, cacheValue, (success, texture) =>
            {
                // The holder check uses Unity's null test, so a holder destroyed during the
                // download is reported as a failure.
                if (success && texture != null && imgHolder != null)
                {
                    // Convert to mesh, make atlas and map uvs
                    RenderUtils.ConvertToQuadMesh(imgHolder, true);
                    RenderUtils.CreateSpriteFromTexture(texture, imgHolder.renderer);

                    //resize to an original ratio or to a specific size
                    Vector2 newScale = ((size.x > 0 && size.y > 0) ? size : prevScale);
                    float newRatio = (float)texture.width / (float)texture.height;

                    newScale.x = newScale.x * (newRatio / prevRatio);
                    imgHolder.transform.localScale = newScale;

                    if (OnCompleted != null)
                    {
                        OnCompleted(true, imgHolder);
                    }
                }
                else if (OnCompleted != null)
                {
                    OnCompleted(false, imgHolder);
                }

                activeDownloads--;
            });
        }
        #endregion
        #region Actions

        public virtual bool RunAction<T>(NodeAction action, T comp) where T : Component
        {
            // The action targets the component's GameObject instead of this node's own.
            return RunAction(action, comp.GetGameObjectSafe());
        }

        public virtual bool RunAction(NodeAction action, GameObject GameObject = null)
        {
            // Outside play mode nothing runs and the method returns false.
            if (Application.isPlaying)
			{
                var scene = GameController.GetCurrentScene();

                if (action != null && scene != null)
                {
                    if (RunningActions == null)
                    {
                        RunningActions = new List<NodeAction>();
                    }
                    // The target defaults to this node's GameObject and is set before Run, so the
                    // action starts with its target known. The node is then registered with the
                    // current scene; UpdateActions, StopAllActions and StopAction take it off
                    // again once no actions remain.
                    var index = RunningActions.Count;
                    RunningActions.Add(action);
                    RunningActions[index].GameObject = GameObject ?? this.gameObject;
                    RunningActions[index].Run();
                    scene.AddNode(this);
                    return true;
                }
                else
                {
                    // A missing action or scene is logged, and the method returns false with
                    // RunningActions unchanged.
                    Debug.LogWarning(string.Format("Failed to run action =>  action: {0} - scene: {1}", action != null ? action.ToString() : "MISSING ACTION", scene != null ? scene.ToString() : "MISSING SCENE"));
                }

            }

            return false;
        }

		public virtual void StopAllActions()
		{
			if (Application.isPlaying)
			{
                var scene = GameController.GetCurrentScene();

				if (RunningActions != null && scene != null)
				{
                    // Each action is stopped with true before the list is cleared, and then the
                    // node leaves the scene. When there is no current scene, nothing is stopped.
                    for (var i = 0; i < RunningActions.Count; i++)
                    {
                        RunningActions[i].Stop(true);
                    }

                    RunningActions.Clear();

                    scene.RemoveNode(this);
				}
			}
		}
		
		public virtual void StopAction<T>(T action = null, string tag = null) where T : NodeAction
        {
            // With no running actions, the call only makes sure the node is off the scene's list.
            if (!HasRunningActions())
            {
                var scene = GameController.GetCurrentScene();
                if (scene != null)
                {
                    scene.RemoveNode(this);
                }
                return;
            }

            if (action != null)
            {
                // A given instance is removed from the list without Stop being called, and the
                // type and tag arguments are then ignored.
                RunningActions.Remove(action);
            }
            else
			{
                // Without an instance, entries whose runtime type is exactly T are removed, so
                // subclasses of T stay. A null tag matches any tag, and null entries are always
                // dropped; with tag "a", an exact-T action tagged "b" stays. Iterating backwards
                // means RemoveAt never shifts entries that are still to be checked.
                for (var i = RunningActions.Count - 1; i >= 0; --i)
                {
                    var action_ = RunningActions[i];
                    if (action_ == null || typeof(T) == action_.GetType() && (tag == null || tag == action_.Tag))
                    {
                        RunningActions.RemoveAt(i);
                    }
                }
			}
		}

        public virtual void UpdateActions(float deltaSeconds)
		{
            // Only an active and enabled node advances its actions.
            if (RunningActions != null && RunningActions.Count > 0 && IsActive && enabled)
			{
				// Example: Slomo 0.5 and a 0.02 s frame give each action 0.01 s.
				float nodeDelta = Slomo * deltaSeconds;

                for (var i = RunningActions.Count - 1; i >= 0; --i)
                {
					// An action's update can shrink the list, so an index that now lies past its
					// end is skipped.
					if (i >= RunningActions.Count)
						continue;
                
                    var action = RunningActions[i];

					if (action != null)
					{
						action.Update(nodeDelta);
					}

					// Finished or null entries are removed by value in the same pass.
					if (action == null || action.HasFinished)
					{
						RunningActions.Remove(action);
					}
				}

				// Once the last action is gone, the node is taken off the scene.
				if (RunningActions.Count == 0)
				{
					var scene = GameController.GetCurrentScene();
					if (scene != null)
					{
						scene.RemoveNode(this);
					}
					
				}
			}
		}
		public bool HasRunningActions()
		{
			return RunningActions != null && RunningActions.Count > 0;
		}
		#endregion

		#region Show/Hide Utils
        // Set the opacity of the node and all its children.
		public void SetOpacity(float opacity)
		{
			// Out-of-range input is clamped, so 1.5 becomes 1, and only alpha changes.
			// GetComponentsInChildren without includeInactive skips inactive children.
			opacity = Mathf.Clamp01(opacity);

			// update opacity of all sprites in children
			foreach(var sprite in GetComponentsInChildren<tk2dBaseSprite>())
			{
				sprite.color = Utils.ColorWithAlpha(sprite.color, opacity);
			}
			
			// update opacity of all labels in children
			foreach(var label in GetComponentsInChildren<tk2dTextMesh>())
			{
				label.color = Utils.ColorWithAlpha(label.color, opacity);
			}
			
			// update opacity of all sprite renderers in children
			foreach(var renderer in GetComponentsInChildren<SpriteRenderer>())
			{
				renderer.color = Utils.ColorWithAlpha(renderer.color, opacity);
			}
		}

        // Set the color of the node and all its children.
		public void SetColor(Color color)
		{
			// update color of all sprites in children
			foreach(var sprite in GetComponentsInChildren<tk2dBaseSprite>())
			{
				// The new RGB is applied while each component keeps its own alpha, so SetColor and
				// SetOpacity work independently.
				sprite.color = Utils.ColorWithAlpha(color, sprite.color.a);
			}
			
			// update color of all labels in children
			foreach(var label in GetComponentsInChildren<tk2dTextMesh>())
			{
				label.color = Utils.ColorWithAlpha(color, label.color.a);
			}
			
			// update color of all sprite renderers in children
			foreach(var renderer in GetComponentsInChildren<SpriteRenderer>())
			{
				renderer.color = Utils.ColorWithAlpha(color, renderer.color.a);
			}
		}

        // Get opacity/alpha of the node
		public float GetOpacity()
		{
			// Returns the alpha of the first component found, trying sprites, then labels, then
			// sprite renderers, and returns 1 when there are none. This assumes every child shares
			// the opacity SetOpacity gave them.
			foreach(var sprite in GetComponentsInChildren<tk2dBaseSprite>())
			{
				return sprite.color.a;
			}
			
			foreach(var label in GetComponentsInChildren<tk2dTextMesh>())
			{
				return label.color.a;
			}
			
			foreach(var renderer in GetComponentsInChildren<SpriteRenderer>())
			{
				return renderer.color.a;
			}

			return 1f;
		}

        // Smartly display or hide a node.
        public void ShowNode(bool show, float duration = 0.4f, Action onFinished = null, Interpolator interpolator = null)
        {
            // Hiding a node that is already inactive finishes at once through onFinished, with no
            // animation.
            if (!IsActive && !show)
            {
                if (onFinished != null)
                {
                    onFinished();
                }
                return;
            }

            // Any running show/hide animation is stopped first so that two animations do not drive
            // the scale at once.
            if (showHideAnim != null)
            {
                StopAction(showHideAnim);
            }

            // The node is activated even when hiding, so the animation can play. A show starts
            // from zero scale and a hide from scale one, and onFinished is invoked through
            // OnFinish when the animation ends.
            this.SetActive(true);
            this.transform.localScale = show ? Vector3.zero : Vector3.one;
            showHideAnim = NodeActionFactory.CreateShowHideNodeAnim(this, show, duration, interpolator);
            RunAction(showHideAnim.OnFinish((action) =>
            {
                if (onFinished != null)
                {
                    onFinished();
                }
            }));
        }

        #region Instantiation
        protected virtual GameObject InstantiateObject(GameObject go)
        {
            return InstantiateObject (go, this.transform);
        }

        protected virtual GameObject InstantiateObject(GameObject go, Transform parent)
        {
            return InstantiateObject (go, parent, Vector2.zero);
        }

        protected virtual GameObject InstantiateObject(GameObject go, Transform parent, Vector3 newPos)
        {
            // The copy is parented, given the parent's localScale as its own, and placed at newPos
            // in parent space; the two-argument form passes the origin. Sorting is then updated
            // for this node's hierarchy.
            var instObj = (GameObject)Instantiate (go);
            instObj.transform.parent = parent;
            instObj.transform.localScale = parent.localScale;
            instObj.transform.localPosition = newPos;
            UpdateSortingOrder ();

            return instObj;
        }
        #endregion

        #endregion

        #region Popups

        private void DumpLoadingPopups(string prefix)
        {
            // Logs every pending popup entry under the given prefix.
            Debug.Log(string.Format("[{0}] Loading Popups", prefix));
            foreach (var entry in _loadingPopups)
            {
                Debug.Log(string.Format(" > [{0},{1}]", entry.Name, entry.Tag));
            }
        }

        /// <summary>
        /// Open a Popup.
        /// </summary>
        /// <param name="onPopupLoaded">Delegate called when the popup is ready to be used.</param>
        public void OpenPopup<T>(Action<T> onPopupLoaded = null, Popup.OnPreDestroyDelegate onPreDestroy = null, string tag = null) where T : Popup
        {
            // The prefab is loaded from Prefabs/Popups with the type name as its name, for example
            // Prefabs/Popups/PopupError.
            OpenPopup<T>("Prefabs/Popups", onPopupLoaded, onPreDestroy, tag);
        }

        /// <summary>
        /// Open a Popup from the Game namespace instead of the TaldaRio namespace.
        /// </summary>
        /// <param name="onPopupLoaded">Delegate called when the popup is ready to be used.</param>
        public void OpenPopupGame<T>(Action<T> onPopupLoaded = null, Popup.OnPreDestroyDelegate onPreDestroy = null, string tag = null) where T : Popup
        {
            // Same as OpenPopup, except that the root is prefixed with the game controller's
            // gameName.
            OpenPopup<T>(string.Format("{0}/Prefabs/Popups", PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.gameName), onPopupLoaded, onPreDestroy, tag);
        }

        /// <summary>
        /// Open a Popup, only if not already opened.
        /// </summary>
        /// <param name="onPopupLoaded">Delegate called when the popup is ready to be used.</param>
        /// <returns>true if the popup has been opened</returns>
        public bool OpenPopupUnique<T>(Action<T> onPopupLoaded = null, Popup.OnPreDestroyDelegate onPreDestroy = null, string tag = null) where T : Popup
        {
            return OpenPopupUnique<T>("Prefabs/Popups", onPopupLoaded, onPreDestroy, tag);
        }

        /// <summary>
        /// Open a Popup from the Game namespace instead of the TaldaRio namespace, only it it is not already opened
        /// </summary>
        /// <param name="onPopupLoaded">Delegate called when the popup is ready to be used.</param>
        /// <returns>true if the popup has been opened</returns>
        public bool OpenPopupUniqueGame<T>(Action<T> onPopupLoaded = null, Popup.OnPreDestroyDelegate onPreDestroy = null, string tag = null) where T : Popup
        {
            return OpenPopupUnique<T>(string.Format("{0}/Prefabs/Popups", PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.gameName), onPopupLoaded, onPreDestroy, tag);
        }

        /// <summary>
        /// Open a Popup from a specific path, only if it is not already opened
        /// </summary>
        /// <param name="path">Path to the popup.</param>
        /// <param name="onPopupLoaded">Delegate called when the popup is ready to be used.</param>
        /// <returns>true if the popup has been opened</returns>
        public bool OpenPopupUnique<T>(string root, Action<T> onPopupLoaded = null, Popup.OnPreDestroyDelegate onPreDestroy = null, string tag = null) where T : Popup
        {
            // Loading requests count as well as open popups, so a second call made before the
            // first load completes is refused.
            if (IsPopupLoading<T>(tag))
            {
                return false;
            }

            if (IsPopupOpen<T>(tag))
            {
                return false;
            }

            OpenPopup<T>(root, onPopupLoaded, onPreDestroy, tag);
            return true;
        }

        /// <summary>
        /// Open a Popup from a specific path.
        /// </summary>
        /// <param name="path">Path to the popup.</param>
        /// <param name="onPopupLoaded">Delegate called when the popup is ready to be used.</param>
        public void OpenPopup<T>(string root, Action<T> onPopupLoaded = null, Popup.OnPreDestroyDelegate onPreDestroy = null, string tag = null) where T : Popup
        {
            OpenPopup<T>(root, Vector2.zero, onPopupLoaded, onPreDestroy, tag);
        }

        public void OpenPopup<T>(string root, Vector2 position, Action<T> onPopupLoaded = null, Popup.OnPreDestroyDelegate onPreDestroy = null, string tag = null) where T : Popup
        {
            // The pending entry is added before the coroutine starts, so IsPopupLoading reports
            // the request at once. The coroutine runs on this node.
            _loadingPopups.Add(new PopupTag(typeof(T).Name, tag));
            StartCoroutine(OpenPopupAsync<T>(root, position, onPopupLoaded, onPreDestroy, tag));
        }

        // Allows to open Popups in background, so we still can use it while the game is loading!
        private IEnumerator OpenPopupAsync<T>(string root, Vector2 position, Action<T> onPopupLoaded, Popup.OnPreDestroyDelegate onPreDestroy, string tag = null) where T : Popup
        {
            string resourceName = typeof(T).Name;

            // Load the prefab from the resources folder.
            ResourceRequest resourceRequest = Resources.LoadAsync(root + "/" + resourceName);
            // The path is root plus a slash plus the type name; yielding the request resumes here
            // once the load completes, whether or not an asset was found.
            yield return resourceRequest;

            if (resourceRequest.asset == null)
            {
                // A missing prefab clears this request's entry and logs an error, so the same type
                // and tag can be requested again.
                _loadingPopups.RemoveAll(x => Utils.EqualsWithNull(x.Name, resourceName) && Utils.EqualsWithNull(x.Tag, tag));
                Debug.LogError(string.Format("Failed to open Popup: {0}", root + "/" + resourceName));
                yield break;
            }

            // ClosePopup removes pending entries, so a missing entry here means the request was
            // cancelled during the load.
            if (!IsPopupLoading<T>(tag))
            {
                // Popup has been cancelled already while loading...
                yield break;
            }

            // In case the tag is not null, check that the child is not already opened or a request is pending.
            if (!string.IsNullOrEmpty(tag))
            {
                // With a non-empty tag, a second request for the same type and tag leaves without
                // instantiating. Its loading entry is cleared before it leaves.
                if (FindPopup<T>(tag) != null)
                {
                    // Popup is already opened, do not open it!
                    _loadingPopups.RemoveAll(x => Utils.EqualsWithNull(x.Name, resourceName) && Utils.EqualsWithNull(x.Tag, tag));
                    yield break;
                }
            }

            // RemoveAll clears every entry with this name and tag. The first matching request to
            // reach this line therefore clears them all, and a matching request still loading then
            // finds no entry and exits at the cancellation check above.
            _loadingPopups.RemoveAll(x => Utils.EqualsWithNull(x.Name, resourceName) && Utils.EqualsWithNull(x.Tag, tag));

            // Instantiate and Open the Popup after it's loaded.
            T popup = ((GameObject)Instantiate(resourceRequest.asset)).GetComponent<T>();
            // The position is in world space. The tag is stored on the popup so FindPopup,
            // IsPopupOpen and ClosePopup can match it.
            popup.transform.position = position;
            popup.Tag = tag;

            if (onPreDestroy != null)
            {
                popup.OnPreDestroy += onPreDestroy;
            }
            // Opening plays the intro tween and closing plays the outro tween.
            popup.OnOpen += (popup_) => { popup.IntroTween(); };
            popup.OnClosed += (popup_) => { popup.OutroTween(); };

            // PreInit runs before the caller's onPopupLoaded, and Open only after it, so the
            // caller configures the popup before it is shown.
            popup.PreInit();
            if (onPopupLoaded != null)
            {
                onPopupLoaded(popup);
            }

            popup.Open();

            yield break;
        }

        /// <summary>
        /// Retrieve a popup.
        /// </summary>
        /// <param name="tag">If it's not null, check that the tag matches the popup'stag.</param>
        /// <returns>the popup if it is currently opened, or null.</returns>
        public T FindPopup<T>(string tag = null) where T : Popup
        {
            // FindObjectsOfType returns only active objects. Popups that are already closing are
            // skipped, a null tag matches any tag, and the first match is returned.
            UnityEngine.Object[] popups = GameObject.FindObjectsOfType(typeof(T));
            foreach (UnityEngine.Object o in popups)
            {
                T popup = o as T;
                if (popup != null && !popup.IsClosing)
                {
                    // Tag is checked only if it's not null
                    if (tag == null || Utils.EqualsWithNull(popup.Tag, tag))
                    {
                        return popup;
                    }
                }
            }

            return null;
        }
        
        /// <summary>
        /// Close all opened Popup.
        /// </summary>
        /// <param name="tag">If it's not null, close only the popup with a matching tag.</param>
        public void ClosePopup<T>(string tag = null) where T : Popup
        {
            string name = typeof(T).Name;
            UnityEngine.Object[] popups = GameObject.FindObjectsOfType(typeof(T));
            foreach (UnityEngine.Object o in popups)
            {
                T popup = o as T;
                // Every matching popup is closed, including ones already closing, and pending
                // loads are cancelled as well. Here a null tag matches every pending tag of this
                // type.
                if (popup != null && (tag == null || Utils.EqualsWithNull(popup.Tag, tag)))
                {
                    popup.Close();
                }
            }
            _loadingPopups.RemoveAll(x => Utils.EqualsWithNull(x.Name, name) && (tag == null || Utils.EqualsWithNull(x.Tag, tag)));
        }

        public bool IsPopupOpen<T>(string tag = null) where T : Popup
        {
            // At the time we open a Popup (which is async), you might think that you can call OpenPopup again in the next frame, but
            // this call wouldn't check the popups being loaded, only the popups already opened... so to fix this, we check first for popups loading...

            if (IsPopupLoading<T>(tag))
            {
                return true;
            }

            UnityEngine.Object[] popups = GameObject.FindObjectsOfType(typeof(T));
            foreach (UnityEngine.Object o in popups)
            {
                T popup = o as T;
                if (popup != null && !popup.IsClosing)
                {
                    // Tag is checked only if it's not null
                    if (tag == null || Utils.EqualsWithNull(popup.Tag, tag))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Record of one pending load. Its fields are read-only and are compared one by one through
        /// Utils.EqualsWithNull in the lookups.
        /// </summary>
        private struct PopupTag
        {
            public readonly string Name;
            public readonly string Tag;

            public PopupTag(string name, string tag)
            {
                this.Name = name;
                this.Tag = tag;
            }
        }

        public bool IsPopupLoading<T>(string tag = null) where T : Popup
        {
            // Unlike ClosePopup, a null tag here does not match every tag; it is passed to
            // Utils.EqualsWithNull like any other value.
            return IsPopupLoadingNoLock<T>(tag);
        }

        private bool IsPopupLoadingNoLock<T>(string tag = null) where T : Popup
        {
            string name = typeof(T).Name;

            foreach (var entry in _loadingPopups)
            {
                if (Utils.EqualsWithNull(entry.Name, name) && Utils.EqualsWithNull(entry.Tag, tag))
                {
                    return true;
                }
            }

            return false;
        }
        #endregion

        #region Widget Sorting
        /// <summary>
        /// Updates the sorting order recursively. Only sorting orders less than 100 can be incremented any higher they are assumed to be captured by a popup.
        /// </summary>
        public void UpdateSortingOrder()
        {
            // The predicate limits the change to non-null renderers whose sortingOrder is below
            // 100, and defaultZ supplies the value passed in.
            gameObject.IncSortingOrderRecursively(defaultZ, r => r != null && r.sortingOrder < 100);
        }

        #endregion

        #region Message Popups

        public void ShowMessage(string message, string title = null, Action<bool> onAccept = null, string tag = null, bool hasButton = true, ShaderPreset buttonPreset = null)
        {
            // Opens a PopupSystem as a simple message without the remember option. The callback
            // forwards only the accept flag, and the tag lets CloseMesssage close the message
            // later.
            this.OpenPopup<PopupSystem>(p =>
            {
                p.Init(message, PopupSystem.CustomType.SimpleMessage, title, false, (accept, remember) =>
                {
                    if (onAccept != null)
                    {
                        onAccept(accept);
                    }
                }, hasButton, buttonPreset);
            }, null, tag);
        }

        public void ShowMessageRemember(string message, string title = null, Action<bool, bool> onAccept = null, string tag = null)
        {
            // The same message popup, with the remember option enabled and both flags forwarded.
            this.OpenPopup<PopupSystem>(p =>
            {
                p.Init(message, PopupSystem.CustomType.SimpleMessage, title, true, (accept, remember) =>
                {
                    if (onAccept != null)
                    {
                        onAccept(accept, remember);
                    }
                });
            }, null, tag);
        }

        public void CheckReminderAndRun(string message, string key, Action action, string title = null)
        {
            // Example: the key exit gives the preference key game.reminder.key.exit.
            string finalKey = string.Format("game.reminder.key.{0}", key);

            // A stored key means the user chose to be remembered, so the action runs with no
            // popup.
            if (PlayerPrefs.HasKey(finalKey))
            {
                action();
            }
            else
            {
                this.OpenPopup<PopupSystem>(p =>
                {
                    p.Init(message, PopupSystem.CustomType.SimpleMessage, title, true, (accept, remember) =>
                    {
                        // Declining runs nothing and changes no preference. Accepting runs the
                        // action, then stores or clears the key according to the remember flag.
                        if (accept)
                        {
                            action();
                            if (remember)
                            {
                                PlayerPrefs.SetInt(finalKey, 1);
                            }
                            else
                            {
                                PlayerPrefs.DeleteKey(finalKey);
                            }
                        }
                    });
                }, null, null);
            }
        }

        public void CloseMesssage(string tag)
        {
            // A null or empty tag is ignored, because ClosePopup with a null tag would close every
            // PopupSystem.
            if (!String.IsNullOrEmpty(tag))
            {
                this.ClosePopup<PopupSystem>(tag);
            }
        }
        
        public void ForgetReminder (string key)
        {
            // Deletes the key that CheckReminderAndRun checks, so its popup appears again on the
            // next call.
            PlayerPrefs.DeleteKey(string.Format("game.reminder.key.{0}", key));
        }
        #endregion

        #region Error Popup

        public void ShowErrorMessage(string text, PopupError.FeedbackType type, bool locale = true, string tag = null)
        {
            this.OpenPopup<PopupError>(x =>
            {
                // With locale true, text is a key looked up through Locales; otherwise it is shown
                // as given.
                x.SetText(locale ? PersistentSingleton<Locales, HideInHierarchy>.GetInstance().Get(text) : text);
                x.SetFeedback(type);
            }, null, tag);
        }
        #endregion

        #region Dialog Popup

        public void ShowDialog(string title, string message, Action<PopupGeneric.ResultCode> onResult, bool hasCancel = true, bool locale = true, string tag = null, string acceptTxtBtn = null, string cancelTxtBtn = null)
        {
            // A tagged dialog replaces an earlier one with the same tag, whether that one is open
            // or still loading.
            if (!String.IsNullOrEmpty(tag))
            {
                this.ClosePopup<PopupGeneric>(tag);
            }

            this.OpenPopup<PopupGeneric>(p =>
            {
                p.Init(locale ? PersistentSingleton<Locales, HideInHierarchy>.GetInstance().Get(title) : title,
                    locale ? PersistentSingleton<Locales, HideInHierarchy>.GetInstance().Get(message) : message,
                    2,  //default is yes/no, send 2 buttons
                    acceptTxtBtn,
                    cancelTxtBtn);

                // Each button reports its result through onResult before closing the popup.
                p.buttonAccept.OnTouched = (b =>
                {
                    onResult(PopupGeneric.ResultCode.Accept);
                    p.Close();
                });

                if (hasCancel)
                {
                    p.buttonCancel.OnTouched = (b =>
                    {
                        onResult(PopupGeneric.ResultCode.Cancel);
                        p.Close();
                    });
                }
                else
                {
                    // Without cancel, the cancel button is hidden and accept is centred at x 0,
                    // keeping its height.
                    p.buttonCancel.SetActive(false);
                    p.buttonAccept.transform.localPosition = new Vector2(0, p.buttonAccept.transform.localPosition.y);
                }

                // The close button reports Close, a result distinct from Cancel.
                p.buttonClose.OnTouched = (b =>
                {
                    onResult(PopupGeneric.ResultCode.Close);
                    p.Close();
                });

            }, null, tag);
        }

        public void CloseDialog(string tag)
        {
            // Same guard as CloseMesssage: an empty tag would close every PopupGeneric.
            if (!String.IsNullOrEmpty(tag))
            {
                this.ClosePopup<PopupGeneric>(tag);
            }
        }
        #endregion

        #endregion
    }
}
