/*
 * A left/right stepper over a float value between MinValue and MaxValue. Each button press moves
 * the value by Step, and from either limit it jumps to the other end. The float, truncated to an
 * index, picks the shown number from ValuesArray when it falls inside that list; otherwise its own
 * truncation is shown. Each change goes through UpdateValue, where a pre-change handler can veto
 * it before listeners, the label and the buttons are updated.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TaldaRio.Extensions;

namespace TaldaRio
{
    public class RankWidget : Widget
    {
        public delegate void OnValueChangedDelegate(long oldValue, long newValue);
        public delegate bool OnPreValueChangedDelegate(long oldValue, long newValue);

        public bool EnableOnAwake = true;
        public float MinValue = 0f;
        public float MaxValue = 1f;
        public float Step = 1;
        public bool CycleRight;
        public bool CycleLeft;
        /// <summary>
        /// OnAwake replaces this with an empty list, so entries must be added after Awake for
        /// GetRealValue to look them up.
        /// </summary>
        public List<int> ValuesArray;

        public Button ButtonLeft { get; private set; }
        public Button ButtonRight { get; private set; }
        public tk2dTextMesh LabelValue { get; private set; }
        private float value;

        event OnValueChangedDelegate onValueChanged = null;
        public event OnValueChangedDelegate OnValueChanged
        {
            add { onValueChanged += value; }
            remove { onValueChanged -= value; }
        }
        
        event OnPreValueChangedDelegate onPreValueChanged = null;
        public event OnPreValueChangedDelegate OnPreValueChanged
        {
            add { onPreValueChanged += value; }
            remove { onPreValueChanged -= value; }
        }

        protected override void OnAwake()
        {
            base.OnAwake();

            ButtonLeft = GetChildButton("ButtonLeft").NullChain( b => {
                b.OnTouched = (_) => OnLeftButtonClicked();
                return b;
            } );

            ButtonRight = GetChildButton("ButtonRight").NullChain( b => {
                b.OnTouched = (_) => OnRightButtonClicked();
                return b;
            } );

            LabelValue = GetChildLabel("LabelValue");

            ValuesArray = new List<int>();
        }

        void OnLeftButtonClicked()
        {
            // At or below MinValue this jumps to MaxValue whatever CycleLeft says. The cycle flags
            // only decide whether the buttons stay enabled at the limits.
            if (value > MinValue) // decrease
                UpdateValue(Math.Max(value - Step, MinValue));
            else // cycle
                UpdateValue(MaxValue);
        }
        
        void OnRightButtonClicked()
        {
            if (value < MaxValue)  // increment
                UpdateValue(Math.Min(value + Step, MaxValue));
            else // cycle
                UpdateValue(MinValue);
        }

        public void UpdateValue(float newValue) {
            if (newValue == value) return;

            long oldValue = GetRealValue(value);
            long realValue = GetRealValue(newValue);

            // Invoking a multicast delegate returns the last handler's result, so with several
            // pre-change handlers only the last one decides.
            if (onPreValueChanged != null && !onPreValueChanged(oldValue, realValue))
                return;

            // Listeners run before value is stored, so GetValue called inside a listener still
            // returns the old value.
            onValueChanged.Map( deleg => deleg(oldValue, realValue) );

            value = newValue;
            LabelValue.text = realValue.ToStringLocale();

            UpdateNavigationButtons();
        }

        void UpdateNavigationButtons() {
            if ( !CycleLeft ) ButtonLeft.Enable(value > MinValue);
            else ButtonLeft.Enable(true);
            if ( !CycleRight ) ButtonRight.Enable(value < MaxValue);
            else ButtonRight.Enable(true);
        }

        // returns a valid value in the context of the widget 
        public long GetRealValue(float value) {
            // With ValuesArray {10, 50, 100}, 1.7 truncates to index 1 and gives 50, while 3 is
            // past the end and gives 3.
            if ( (int)value >= 0 && ValuesArray.Count > value ) return ((long)ValuesArray[(int)value]);
            return (long)value;
        }

        public long GetValue() {
            return GetRealValue(value);
        }

        public void EnableButtons() {
            UpdateNavigationButtons();
        }

        public void DisableButtons() {
            ButtonLeft.Disable();
            ButtonRight.Disable();
        }
    }
}
