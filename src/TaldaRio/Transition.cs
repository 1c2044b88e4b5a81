/*
 * Switches scenes, optionally behind a full-screen fade. FadeAndLoadLevel creates a Fade object
 * with this component, sets the static IsTransitioning flag and starts the DoFade coroutine. The
 * object survives loading and can add a black overlay. After half the duration it clears the
 * current scene and activates a matching child of ScenesContainer or loads the level
 * asynchronously by name. It then waits until GameController reports a new current scene and
 * announces the trip. Finally it fades the overlay out, clears IsTransitioning and destroys
 * itself.
 */
using System.Collections;
using UnityEngine;

namespace TaldaRio
{
    public class Transition : MonoBehaviour
    {
        /// <summary>
        /// Shared by every instance; true from FadeAndLoadLevel until the transition object is
        /// destroyed at the end of DoFade.
        /// </summary>
        public static bool IsTransitioning { get; private set; }

        /// <summary>
        /// Created on demand and parented to this object, so it persists and is destroyed along
        /// with it.
        /// </summary>
        private GameObject FadeObject;

        public static void FadeAndLoadLevel(string level, float duration, Color color, bool applyFade = true)
        {
            GameObject go = new GameObject("Fade");
            go.tag = "TransitionManager";
            go.AddComponent<Transition>();
            // Set after the component is added, because its Awake resets the flag to false.
            IsTransitioning = true;
            go.GetComponent<Transition>().Fade(level, duration, color, applyFade);
        }

        void Awake()
        {
            IsTransitioning = false;
        }

        void Fade(string level, float duration, Color color, bool applyFade = true)
        {
            StartCoroutine(DoFade(level, duration, color, applyFade));
        }

        void CreateFadeObject()
        {
            if (!FadeObject)
            {
                // A 1x1 white texture, tinted through renderer.color to transparent black.
                Color col = new Color(1,1,1,1);
                Texture2D texture = new Texture2D(1, 1);
                texture.SetPixel(0, 0, col);
                texture.Apply();

                FadeObject = new GameObject("TransitionFade");
                FadeObject.tag = "TransitionManager";
                FadeObject.transform.parent = transform;
                SpriteRenderer renderer = FadeObject.AddComponent<SpriteRenderer>();
                Rect rect = new Rect(0,0,texture.width, texture.height);
                // At 1 pixel per unit the sprite is one unit square, so scaling by the screen
                // extents, such as 1024 by 768, covers the screen.
                Sprite sprite = Sprite.Create(texture, rect, new Vector2(0.5f, 0.5f), 1);
                renderer.sortingLayerName = "System popups";
                renderer.sortingOrder = 0;
                renderer.material.mainTexture = texture;
                renderer.sprite = sprite;
                Color t = Color.black;
                t.a = 0f;
                renderer.color = t;

                var pos = new Vector3(0, 0, 0);
                FadeObject.transform.position = pos;

                var gameCamera = GameObject.Find("GameCamera").GetComponent<tk2dCamera>();
                FadeObject.transform.localScale = new Vector3(
                       gameCamera.ScreenExtents.width, gameCamera.ScreenExtents.height, 1f);

                Node node = FadeObject.AddComponent<Node>();
                NodeActionFadeIn fadeIn = new NodeActionFadeIn(0.4f);
                node.RunAction(fadeIn);
            }
        }

        IEnumerator DoFade(string level, float duration, Color color, bool applyFade = true)
        {
            // Get previous scene
            var scene = GameController.GetCurrentScene();
            string prevScene = (scene != null) ? scene.name : string.Empty;
            transform.position = Vector3.zero;
            // Keeps this object and its coroutine alive through LoadLevelAsync.
            DontDestroyOnLoad(gameObject);

            if (applyFade)
            {
                CreateFadeObject();
            }

            float time = 0.0f;
            float halfDuration = duration * 0.5f;
            // Waits half the duration on accumulated frame time; a duration of 1 gives 0.5 s
            // before the switch.
            while (time < halfDuration)
            {
                time += Time.deltaTime;
                yield return null;
            }

            // Clearing the current scene lets the later wait loop detect the next scene once it
            // registers.
            GameController.SetCurrentScene(null);
            yield return null;

            GameObject level_prefab = null;
            if (GameObject.Find("ScenesContainer"))
            {
                foreach (Transform subScene in GameObject.Find("ScenesContainer").transform)
                {
                    // Skips children whose hideFlags equal exactly NotEditable or HideAndDontSave.
                    if (subScene.gameObject.hideFlags == HideFlags.NotEditable ||
                        subScene.gameObject.hideFlags == HideFlags.HideAndDontSave)
                        continue;

                    if (level == subScene.name)
                    {
                        level_prefab = subScene.gameObject;
                        break;
                    }
                }
            }

            if (!level_prefab)
            {
                // No matching child, so the level is loaded by name and the coroutine resumes when
                // loading completes.
                var async = Application.LoadLevelAsync(level);
                yield return async;
            }
            else
            {
                // Deactivates every active Scene object before activating the matching child.
                foreach (Scene subScene in FindObjectsOfType(typeof(Scene)))
                {
                    subScene.gameObject.SetActive(false);
                }

                level_prefab.SetActive(true);
                Resources.UnloadUnusedAssets();
            }

            // Waits frame by frame until GameController reports a current scene.
            while (GameController.GetCurrentScene() == null)
            {
                yield return null;
            }

            PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.GetInstance().NotifyTravelComplete(prevScene, level);

            time = 0.0f;
            // Removes the object named PopupLoading.
            Destroy(GameObject.Find("PopupLoading"));

            if (applyFade)
            {
                Node node = FadeObject.AddComponent<Node>();
                NodeActionFadeOut fadeOut = new NodeActionFadeOut(0.4f);
                NodeActionInvoke invokeDestroy = new NodeActionInvoke(() =>
                    {
                        IsTransitioning = false;
                        Destroy(gameObject);
                    });

                // Fades the overlay for 0.4 s, then clears the flag and destroys this object
                // together with its overlay child.
                node.RunAction(new NodeActionSequence(fadeOut, invokeDestroy));
            }
            else
            {
                IsTransitioning = false;
                Destroy(gameObject);
            }
        }
    }
}
