/*
 * A turn countdown placed at one of the table seats. StartCountdown reparents it to the seat's
 * slot and starts Update. Update shrinks the bar sprite along x in step with the time left, keeps
 * the animated piece at the bar's tip, and lowers the label once per whole second. Both parts are
 * hidden when fewer than one second remains. OnStart caches the parts and hides the object, so it
 * must run before StartCountdown.
 */
using System;
using TaldaRio;
using System.Collections.Generic;
using UnityEngine;

using TaldaRio.Extensions;

public class TimerMecha : Node
{
    public List<UnityEngine.Transform> TimerPositions;
    private tk2dSprite mecha;
    private tk2dTextMesh timerLabel;
    private UnityEngine.Transform timer;
    private UnityEngine.Transform animatedMecha;
    private UnityEngine.Bounds animatedMechaBounds;

    private float mechaSeconds;
    private float turnDuration;
    private float remainingSeconds;
    private float counterTime;
    private float originalXScale;

    private bool timerActive;

    protected override void OnStart()
    {
        base.OnStart();

        timer = GetTransform("TimerMecha");
        mecha = GetChildSprite("Mecha");
        animatedMecha = GetChildTransform("AnimatedMecha");
        timerLabel = GetChildLabel("TimerLabel");
        // The bar's full width; the scale in UpdateMecha is a fraction of this.
        originalXScale = mecha.scale.x;
        animatedMechaBounds = animatedMecha.gameObject.GetComponent<MeshFilter>().sharedMesh.bounds;
        MoveAnimatedMechaToMechaTip();
        gameObject.SetActive(false);
    }

    private void Update()
    {
        // Stops at zero without any event; the parts are already hidden by UpdateMecha.
        if (!timerActive || !(remainingSeconds > 0))
            return;

        counterTime += Time.deltaTime;
        mechaSeconds -= Time.deltaTime;

        // counterTime keeps the fraction over one second. At most one second is counted per frame.
        if (counterTime >= 1)
            UpdateLabelTimer();
        UpdateMecha();
    }

    public void UpdateLabelTimer()
    {
        // Subtracting 1 rather than zeroing keeps the leftover fraction, so the seconds do not
        // drift.
        counterTime--;
        remainingSeconds--;
        timerLabel.text = remainingSeconds.ToString();
    }

    public void UpdateMecha()
    {
        if (remainingSeconds < 1)
        {
            mecha.gameObject.SetActive(false);
            animatedMecha.gameObject.SetActive(false);
            return;
        }

        // Worked example: turnDuration 10 and 2.5 seconds elapsed leave mechaSeconds at 7.5, so
        // the bar is 0.75 of its original width while the label shows 8.
        mecha.scale = new Vector3 { x = mechaSeconds * originalXScale / turnDuration, y = 1, z = 1 };
        MoveAnimatedMechaToMechaTip();
    }

    public virtual void StartCountdown(float turnDuration, int tablePosition)
    {
        this.turnDuration = turnDuration;
        mechaSeconds = this.turnDuration;
        // Convert.ToInt32 rounds to the nearest even integer on halves, so 10.5 shows 10.
        remainingSeconds = Convert.ToInt32(turnDuration);
        counterTime = 0;
        timerActive = true;
        timerLabel.text = remainingSeconds.ToString();
        gameObject.SetActive(true);
        mecha.gameObject.SetActive(true);
        animatedMecha.gameObject.SetActive(true);
        PrepareTransform(tablePosition);

    }

    public virtual void StopCountdown()
    {
        remainingSeconds = 30;
        counterTime = 0;
        timerActive = false;
        mecha.scale = new Vector3 { x = originalXScale, y = 1, z = 1 };
        gameObject.SetActive(false);
        mecha.gameObject.SetActive(false);
        animatedMecha.gameObject.SetActive(false);
    }

    private void MoveAnimatedMechaToMechaTip()
    {
        var bounds = mecha.gameObject.GetComponent<MeshFilter>().sharedMesh.bounds;
        // Puts the animated piece at the bar mesh's width minus 40% of its own width, with y and z
        // at 0.
        animatedMecha.localPosition = new Vector2 { x = bounds.size.x - (animatedMechaBounds.size.x * 0.4f) };
    }
    private void PrepareTransform(int tablePosition)
    {
        // Expects a valid index into TimerPositions; the local position is zeroed in x and y and
        // takes z from the position read after reparenting.
        timer.parent = TimerPositions[tablePosition];
        timer.localPosition = new Vector3 { z = timer.position.z };
        Rotate(GetTimerRotation(tablePosition), GetTimerLabelOffset(tablePosition));
    }

    private static Quaternion GetTimerRotation(int tablePosition)
    {
        // Seats 0–3 each get a fixed orientation; any other value falls back to none.
        switch (tablePosition)
        {
            case 0:
                return Quaternion.Euler(0, 0, 0);
            case 1:
                return Quaternion.Euler(0, 180, 270);
            case 2:
                return Quaternion.Euler(0, 180, 180);
            case 3:
                return Quaternion.Euler(-180, -180, 90);
            default:
                return Quaternion.Euler(0, 0, 0);
        }
    }

    private static Vector3 GetTimerLabelOffset(int tablePosition)
    {
        switch (tablePosition)
        {
            case 0:
                return new Vector3(0, -3, 0);
            case 1:
                return new Vector3(3, 0.5f, 0);
            case 2:
                return new Vector3(0,  3, 0);
            case 3:
                return new Vector3(3, 0.5f, 0);
            default:
                return new Vector3(0, 0, 0);
        }
    }

    private void Rotate(Quaternion rotation, Vector3 labelOffset)
    {
        timer.rotation = rotation;
        // The label's world rotation is reset after the timer turns, so the text stays upright at
        // every seat.
        timerLabel.transform.rotation = Quaternion.Euler(0, 0, 0);
        timerLabel.transform.localPosition = labelOffset;
    }
}
