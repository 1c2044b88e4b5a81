/*
 * A generic popup that shows an announcement with optional speaker sprite, dim background, delayed
 * sound and timed close, where T is the concrete announcer type. Callers go through the static
 * Speak methods. In a game scene a message opens a T popup at once, or waits in a static queue
 * while one is already open. When a popup dies it starts the next queued message, so messages play
 * one after another. Each message is an immutable EPendingMessage passed into Init and read again
 * by the tween and close steps.
 */
using Node = TaldaRio.Node;
using System;
using System.Collections.Generic;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
    public class Announcer<T> : Popup where T : Announcer<T>
    {
        #region Initiation

        /// <summary>
        /// Immutable set of display options for one announcement, built by Speak and kept as the
        /// popup's Message.
        /// </summary>
        public struct EPendingMessage
        {
            public readonly string Message;
            public readonly string Audio;
            public readonly float AudioVolume;
            public readonly float ShowDelay;
            public readonly float LifeTime;
            public readonly bool ShowDude;
            public readonly bool ApplyDim;
            public readonly bool EatInput;
            public readonly Transform SpeakerPosition;
            public readonly Action OnStartShow;
            public readonly Action<Announcer<T>> OnOpen;
            public readonly Action<Announcer<T>> OnClose;

            public EPendingMessage(string message, string audio, float audioVolume, float showDelay, float lifeTime, bool showDude, bool applyDim, bool eatInput, Transform speakerPosition, Action onStartShow,
                                    Action<Announcer<T>> onOpen, Action<Announcer<T>> onClose)
            {
                Message = message;
                Audio = audio;
                AudioVolume = audioVolume;
                ShowDelay = showDelay;
                LifeTime = lifeTime;
                ShowDude = showDude;
                ApplyDim = applyDim;
                EatInput = eatInput;
                SpeakerPosition = speakerPosition;
                OnStartShow = onStartShow;
                OnOpen = onOpen;
                OnClose = onClose;
            }
        }

        #endregion

        #region Variables

        /// <summary>
        /// Static fields of a generic class exist once per closed type, so each announcer type T
        /// has its own queue; Speak fills it and OnDie drains one message at a time.
        /// </summary>
        static private Queue<EPendingMessage> pendingMessages = new Queue<EPendingMessage>();

        tk2dSprite spriteDude;
        Transform speakerPanel;        
        Label labelMessage;

        public EPendingMessage Message { get; private set; }

#endregion

        #region Awake & init

        protected override void OnAwake()
        {
            base.OnAwake();
            spriteDude = GetChildSprite("SpriteDude");
            this.labelMessage = GetChildPsLabel("LabelMessage");  
            speakerPanel = GetChildTransform("SpeakerPanel");
        }

        public void Init(EPendingMessage message)
        {
            this.Message = message;

            // The label is optional, and its text is only set when it was found.
            if (labelMessage) labelMessage.text = Message.Message;

            applyDim = Message.ApplyDim;
            EatInput = Message.EatInput;

            // With a speaker transform, the panel moves to that transform's world position;
            // without one it keeps its layout position.
            if (Message.SpeakerPosition) speakerPanel.position = Message.SpeakerPosition.position;

            spriteDude.SetActive(Message.ShowDude);
        }

        #endregion

        protected override bool CheckOutside(Vector2 pos)
        {
            // Every position counts as outside for the base popup's check.
            return true;
        }

        #region Dim

        protected override void AddDim()
        {
            isOpening = true;

            // Near-black at 60% opacity: 10/255 on each channel with alpha 0.6.
            var dimColor = new Color(10.0f / 255.0f, 10.0f / 255.0f, 10.0f / 255.0f, 0.6f);

            var texture = new Texture2D(1, 1);
            texture.SetPixel(0, 0, dimColor);
            texture.Apply();

            Dim = new GameObject("DimFade");
            Dim.transform.parent = transform;

            var rend = Dim.AddComponent<SpriteRenderer>();
            var rect = new Rect(0, 0, texture.width, texture.height);
            // One pixel per unit makes the 1x1 sprite one unit wide, so the scale set below equals
            // the screen extents in world units.
            var sprite = Sprite.Create(texture, rect, new Vector2(0.5f, 0.5f), 1);
           
            // The dim shares the dude sprite's sorting layer and sits one order below defaultZ on
            // that layer.
            rend.sortingLayerName = spriteDude.GetComponent<Renderer>().sortingLayerName;                       
            rend.sortingOrder = defaultZ - 1;
            rend.material.mainTexture = texture;
            rend.sprite = sprite;

            // Starts fully transparent; the fade-in below raises the alpha.
            var color = rend.color;
            color.a = 0;
            rend.color = color;

            Dim.transform.position = new Vector3(0, 0, -1);
            Dim.transform.localScale = new Vector3(Cam.ScreenExtents.width, Cam.ScreenExtents.height, 1);

            var node = Dim.AddComponent<Node>();
            var fade = new NodeActionFadeIn(0.4f);
            node.RunAction(fade);

            // isOpening, set at the start of this method, stays true for the 0.4-second fade.
            fade.OnFinish(a => isOpening = false);
        }

        #endregion

        #region Animation modules

        public override void IntroTween()
        {
            base.IntroTween();

            // Sound needs both a name and a positive volume; it starts 0.8 seconds later and is
            // skipped if the popup began closing in the meantime.
            if (!string.IsNullOrEmpty(Message.Audio) && Message.AudioVolume > 0)
            {
                RunAction(new NodeActionDelay(0.8f).OnFinish(a =>
                {
                    if (!this.IsClosing)
                        AudioManager.Instance.PlaySound(Message.Audio, Message.AudioVolume, true);
                }));
            }

            // OnOpen runs right away, without waiting for the sound delay.
            if (Message.OnOpen != null)
                Message.OnOpen(this);

            // Closes automatically after LifeTime seconds, which defaults to 2 through Speak.
            RunAction(new NodeActionDelay(Message.LifeTime).OnFinish(a =>
            {
                Close();
            }));
        }

        bool outroIsDestroyed = false;
        
        public override void OutroTween()
        {
            OnPreDestroy += p => outroIsDestroyed = true;

            base.OutroTween();
        }

        protected override void OnDie()
        {
            // The next queued message starts before this popup's OnClose callback and the base
            // teardown run.
            if (pendingMessages.Count > 0)
            {
                SpeakNow(pendingMessages.Dequeue());
            }

            if (Message.OnClose != null) Message.OnClose(this);

            base.OnDie();
        }

        #endregion

        #region API

        public static void Speak(string message, string audio = null, float audioVolume = 0.5f, float showDelay = 0f, float lifeTime = 2f, bool showDude = true, bool applyDim = true, bool eatInput = true, Transform speakerPosition = null, Action onStartShow = null, Action<Announcer<T>> onOpen = null, Action<Announcer<T>> onClose = null)
        {
            Speak(new EPendingMessage(message, audio, audioVolume, showDelay, lifeTime, showDude, applyDim, eatInput, speakerPosition, onStartShow, onOpen, onClose));
        }

        public static void Speak(EPendingMessage msg)
        {
            var gc = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance;

            // With no controller or scene, or outside a game scene, the message is dropped rather
            // than queued.
            if (gc && gc.CurrentScene && gc.CurrentScene.IsGame)
            {
                // Only one T popup shows at a time; further messages wait in the queue for OnDie.
                if (!gc.CurrentScene.IsPopupOpen<T>())
                {
                    SpeakNow(msg);
                }
                else
                {
                    pendingMessages.Enqueue(msg);
                }
            }
        }

        private static void SpeakNow(EPendingMessage msg)
        {
            var gc = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance;

            if (gc && gc.CurrentScene && gc.CurrentScene.IsGame)
            {
                // OnStartShow fires immediately, even when the popup itself waits ShowDelay
                // seconds.
                if (msg.OnStartShow != null) msg.OnStartShow();

                // The lambda reads gc.CurrentScene again when the delay finishes, so the popup
                // opens in whatever scene is current then.
                if (msg.ShowDelay > 0f)
                    gc.CurrentScene.RunAction(new NodeActionDelay(msg.ShowDelay).OnFinish(a => SpeakNowInternal(msg, gc.CurrentScene, gc.gameName)));
                else
                    SpeakNowInternal(msg, gc.CurrentScene, gc.gameName);
            }
        }

        private static void SpeakNowInternal(EPendingMessage msg, Scene currentScene, string gameName)
        {           
            // Closes any T popup still open before opening the new one and passing it the message.
            currentScene.ClosePopup<T>();
            currentScene.OpenPopupGame<T>(p => p.Init(msg), null, null);
        }

        #endregion
    }
}
