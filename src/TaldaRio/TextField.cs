/*
 * Edits a short string through the platform touch screen keyboard and mirrors it into a
 * tk2dTextMesh label. A press scales the field up, moving the finger cancels the press, and
 * release opens the keyboard. On release the field either reports to a parent WidgetGroup or takes
 * focus itself; with a group, the group's OnChildReleased event decides focus through
 * OnGroupChildReleased. While focused and the keyboard is open, Update copies the typed text into
 * text and the label. The label shows the placeholder when empty, asterisks when Secure and only
 * the tail when too long. Done fires OnDoneDelegate; cancel clears the field.
 */
using System;
using UnityEngine;

namespace TaldaRio
{
    public class TextField : Widget
    {
        public tk2dTextMesh Label;
        public Color LabelColor;
        /// <summary>
        /// Secure masks the label and opens the keyboard in secure mode with the Default type;
        /// otherwise the EmailAddress keyboard is used.
        /// </summary>
        public bool Secure;
        public Action<TextField> OnDoneDelegate;

        protected bool selected;
        protected bool disabled;
        /// <summary>
        /// Only a focused field reads the keyboard in Update.
        /// </summary>
        protected bool focus = false;

        /// <summary>
        /// The label's starting text, shown as a placeholder whenever the field is empty or
        /// cleared.
        /// </summary>
        private string originalMsg;
        private Color originalColor;
        /// <summary>
        /// The label's maxChars from OnAwake, written back after each edit.
        /// </summary>
        private int labelMaxChars;

        private string text = string.Empty;
        private TouchScreenKeyboard kb;

        protected override void OnAwake()
        {
            base.OnAwake();
            this.labelMaxChars = Label.maxChars;
        }

        protected override void OnStart()
        {
            base.OnStart();

            originalMsg = Label.text;
            originalColor = Label.color;

            var parentGroup = this.GetComponentInParent<WidgetGroup>();
            if (parentGroup != null)
            {
                // Removing before adding keeps a repeated OnStart from subscribing twice.
                parentGroup.OnChildReleased -= OnGroupChildReleased;
                parentGroup.OnChildReleased += OnGroupChildReleased;
            }
        }

        public override void OnTouchBegan(Vector2 point)
        {
            if (!selected && !disabled)
            {
                base.OnTouchBegan(point);

                // action performed when pressed here
                RunAction(new NodeActionScaleTo(0.1f, 1.1f * DefaultScale.x));
                selected = true;
            }
        }

        public override void OnTouchMoved(Vector2 point)
        {
            // Dragging ends the press and shrinks the field back without opening the keyboard.
            if (selected && !disabled)
            {
                base.OnTouchMoved(point);

                // action performed when unpressed here
                RunAction(new NodeActionScaleTo(0.1f, 1.0f * DefaultScale.x));
                selected = false;
            }
        }

        public override void OnTouchEnded(Vector2 point)
        {
            if (selected && !disabled)
            {
                base.OnTouchEnded(point);

                // action performed when unpressed here
                RunAction(new NodeActionScaleTo(0.1f, 1.0f * DefaultScale.x));
                PersistentSingleton<AudioManager, ShowInHierarchy>.GetInstance().PlaySound("Common/Audio/btn-click", -1f, true);
                // Opens with empty text, no autocorrection and single line, then preloads the
                // current value so editing continues from it.
                kb = TouchScreenKeyboard.Open(string.Empty, Secure ? TouchScreenKeyboardType.Default : TouchScreenKeyboardType.EmailAddress, false, false, Secure);
                kb.text = text;

                var parentGroup = GetComponentInParent<WidgetGroup>();
                if (parentGroup != null)
                {
                    parentGroup.OnChildReleasedNotification(this.gameObject);
                }
                else
                {
                    focus = true;
                    // Without a group the field takes focus itself and enables the component so
                    // Update runs.
                    enabled = true;
                }
            }
        }

        void Update()
        {
            if (focus && kb != null)
            {
                text = kb.text;

                if (kb.text.Length < 1)
                {
                    Label.text = originalMsg;
                }
                else
                {
                    if (!Secure)
                        Label.text = (kb.text.Length <= Label.maxChars) ? kb.text : TooLongStringFeedback(kb.text);
                    else
                        Label.text = SecureString(kb.text);

                }

                // The original colour is used while typing; on done the label switches to
                // LabelColor only if text was entered.
                Label.color = originalColor;

                if (kb.done)
                {

                    Label.color = (kb.text.Length < 1) ? originalColor : LabelColor;

                    RunAction(new NodeActionScaleTo(0.1f, 1f * DefaultScale.x));
                    // Dropping kb stops keyboard reads until the next tap, though focus stays set.
                    kb = null;

                    if (OnDoneDelegate != null)
                    {
                        OnDoneDelegate(this);
                    }
                }
                else if (kb.wasCanceled)
                {
                    // A cancelled keyboard empties the text and restores the placeholder.
                    Clear();
                }
            }

            Label.maxChars = labelMaxChars;
        }

        protected override void OnDie()
        {
            base.OnDie();

            var parentGroup = this.GetComponentInParent<WidgetGroup>();
            if (parentGroup != null)
            {
                parentGroup.OnChildReleased -= OnGroupChildReleased;
            }
        }

        public override bool ContainsPoint(Vector2 point)
        {
            if (disabled)
                return false;

            // Only the first four colliders found at the point are compared with this one.
            var colliders = new Collider2D[4];
            int numHit = Physics2D.OverlapPointNonAlloc(point, colliders);
            for (var i = 0; i < numHit; ++i)
            {
                if (this.collider2D == colliders[i])
                {
                    return true;
                }
            }
            return false;
        }

        public string GetText()
        {
            return text;
        }

        public void SetText(string s)
        {
            // An empty string is ignored rather than clearing the field; Clear does that.
            if (s.Length < 1)
                return;

            this.Label.color = this.LabelColor;
            this.Label.text = s;
            this.text = this.Label.text;

            this.Label.maxChars = labelMaxChars;
        }

        public void Clear()
        {
            text = string.Empty;
            this.Label.text = this.originalMsg;
            this.Label.color = this.originalColor;

            this.Label.maxChars = labelMaxChars;
            if (kb != null)
            {
                kb = null;
            }
        }

        private string TooLongStringFeedback(string str)
        {
            // Called only when str is longer than maxChars, so the Substring start index is
            // positive.
            return "  ..." + str.Substring(str.Length - this.Label.maxChars);
        }

        private static string SecureString(string str)
        {
            string tmp = string.Empty;

            // One asterisk per character, so "abc" becomes "***".
            for (int i = 0; i < str.Length; ++i)
                tmp += "*";

            return tmp;
        }

        public void OnGroupChildReleased(GameObject old, GameObject last)
        {
            // Focus goes only to the most recently released child, and every other field in the
            // group disables itself.
            focus = last.Equals(this.gameObject);
            enabled = focus;
        }
    }
}
