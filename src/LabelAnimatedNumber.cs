/*
 * Animates a label's displayed number from its previous target to a new one over Duration seconds.
 * SetNextValue starts a run by moving the old target into value, resetting the timer and
 * re-enabling the component. Update then interpolates, formats with Decimals and writes the text
 * each frame. It raises OnValueUpdated whenever the visible string changes and OnNextValueFinished
 * when the run ends, after which it disables itself. ForceValue jumps straight to a number with no
 * animation.
 */
using System;
using TaldaRio;
using TaldaRio.Extensions;

public class LabelAnimatedNumber : Label
{
    public float Duration = 1f;
    public float BumpOriginalScale = 1f;
    public float BumpScale = 0.2f;
    public int Decimals;
    public bool BumpAnimation;

    float currentUpdate;
    double value;
    double nextValue;
    public Action OnNextValueFinished;
    public Action OnValueUpdated;

    protected override void OnAwake()
    {
        base.OnAwake();
        // Shows the starting value with no decimals before any animation runs.
        text = MiscExt.ToStringLocale(value,0);
    }

    void Update()
    {
        if (Duration > 0)
        {
            // Fraction of the run elapsed, clamped to 0..1; for example, with Duration 2 and
            // currentUpdate 0.5, percent is 0.25, so going from 10 to 30 shows 15.
            var percent = UnityEngine.Mathf.Clamp01(currentUpdate / Duration);

            var number = Utils.Lerpd(value, nextValue, percent);
            string strNumber = MiscExt.ToStringLocale(number, Decimals);
            if (OnValueUpdated != null && 
                !text.Equals(strNumber, StringComparison.InvariantCultureIgnoreCase))
                OnValueUpdated();


            text = strNumber;
            // The component stays enabled only while the run is unfinished, so the frame that
            // reaches percent 1 writes exactly nextValue and is the last one.
            enabled = percent < 1;

            if (enabled)
            {
                // Time is added after drawing, so the first frame of a run always shows the start
                // value.
                currentUpdate += UnityEngine.Time.deltaTime;
            }
            else if (OnNextValueFinished != null)
            {
                OnNextValueFinished();
            }
        }
        else
        {
            // A zero or negative Duration skips interpolation and shows the target at once.
            enabled = false;
            text = MiscExt.ToStringLocale(nextValue, Decimals);
            if (OnNextValueFinished != null)
                OnNextValueFinished();
        }
    }

    //--------------------------------------------------------------------------------------------------------------
    public void SetNextValue(int newValue)
    {
        SetNextValue((long)newValue);
    }
    //--------------------------------------------------------------------------------------------------------------
    public void SetNextValue(long newValue)
    {
        // Setting the same target again is ignored and does not restart a running animation.
        if (nextValue != newValue)
        {
            // The new run starts from the previous target, not from the number currently on
            // screen.
            value = nextValue;
            nextValue = newValue;
            currentUpdate = 0;
            enabled = true;
        }
    }
    //--------------------------------------------------------------------------------------------------------------
    public void ForceValue(long newValue)
    {
        // Both fields take the new number, so a later SetNextValue animates from here.
        value = newValue;
        nextValue = newValue;
        text = MiscExt.ToStringLocale(newValue);
        enabled = false;
    }
    //--------------------------------------------------------------------------------------------------------------
}
