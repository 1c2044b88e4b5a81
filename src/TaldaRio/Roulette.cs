/*
 * A spinning wheel divided into Slices equal slices, driven each frame by Update. Spin eases the
 * speed up to a target, and the wheel then turns at that steady speed. StopAt eases it down so it
 * comes to rest on a chosen slice; SetVelocity instead turns it at a fixed speed until stopped.
 * After every rotation step the slice nearest the top is marked current. Stop marks that slice
 * selected and raises OnSliceSelected. Play and Stop switch knob and flipper collisions on and
 * off, so the flipper only reacts while the wheel is playing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;

namespace TaldaRio {
    [ExecuteInEditMode]
    public class Roulette : Node {

        /// <summary>
        /// Phases of a power spin: easing up to maxVelocity, turning at that speed, then easing
        /// down toward the target slice.
        /// </summary>
        private enum AnimationState {
            Acceleration,
            Stable,
            Deceleration,
        }

        public delegate void OnSliceSelectedDelegate(RouletteSlice slice);
        public delegate void EndedSpinning();
        public delegate void OnSpinMaxDelegate();
        public delegate void OnSpinedDelegate();

        public event OnSliceSelectedDelegate    OnSliceSelected;
        public event EndedSpinning              OnEndedSpinning;
        public event OnSpinMaxDelegate          OnSpinMax;
        public event OnSpinedDelegate           OnSpined;

        public bool CWRotation = true;
        public int Slices = 12;
        public float DefaultVelocity = 140.0f;
        public int MaxSlowDownTurns = 6;

        public float FlipperDrag = -200.0f;
        public float FlipperFriction = 0.99f;
        public float FlipperLimit = 60.0f;
        public float FlipperOffset = 0.0f;
        public bool PlayOnAwake = false;

        public List<RouletteSlice> SliceList { get; private set; }
        public bool Playing { get; private set; }
        public bool IsPaused { get; private set; }
        /// <summary>
        /// True above three times MaxVelocity; with the default 140 that means more than 420
        /// degrees per second. RouletteFlipper only emits particles in this case.
        /// </summary>
        public bool IsHighPowerSpin { get { return Velocity > MaxVelocity * 3.0f; } }

        public float Velocity = 0.0f;
        public float MaxVelocity = 140.0f;
        public float MinVelocity = 10.0f;

        public GameObject RouletteBody { get; private set; }
        public RouletteSlice CurrentSlice { get; private set; }
        public RouletteFlipper Flipper { get; private set; }
        public bool IsConsVelocity { get; private set; }
        public bool IsShowingPositions { get; private set; }

        private float oldFlipperOffset = 0.0f;
        /// <summary>
        /// Angular width of one slice; with the default 12 slices this is 30 degrees.
        /// </summary>
        private float degreesPerSlice = 0.0f;
        private AnimationState state;
        /// <summary>
        /// Peak speed of the current spin, as opposed to the public MaxVelocity, which is the base
        /// that Spin multiplies.
        /// </summary>
        private float maxVelocity = 0.0f;

        private float spinPower = 0.0f;
        private float remappedPower = 0.0f;

        private float animStartTime;
        private float animaTime;

        private int targetSliceId = 0;
        private float targetAngles = 0.0f;
        /// <summary>
        /// Degrees turned since deceleration began; compared with targetAngles to decide when the
        /// wheel stops.
        /// </summary>
        private float accumAngles = 0.0f;
        /// <summary>
        /// Set by StopAt and consumed on the next deceleration frame, which then computes the
        /// stopping distance once.
        /// </summary>
        private bool stopping = false;
        /// <summary>
        /// Guards UpdateCurrentSlice so it runs at most once per frame; Update and SnapTo clear it
        /// before refreshing.
        /// </summary>
        private bool updatingSlice = false;

        protected override void OnAwake() {
            base.OnAwake();

            RouletteBody = GetChildGameObject("RouletteBody");
            Flipper = GetChildWidget<RouletteFlipper>("RouletteFlipper");
            // Computed in edit mode too, because the class runs with ExecuteInEditMode.
            degreesPerSlice = 360.0f / (float)Slices;

            if (Application.isPlaying) {
                // Slices are gathered only at play time. The loop below expects at least Slices of
                // them under RouletteBody and gives each its index as its id.
                SliceList = GetAllChildrenWidgetRecursive<RouletteSlice>(RouletteBody);

                for (int i = 0; i < Slices; i++) {
                    SliceList[i].Init(this, i);
                }
            }

            if (Flipper != null) {
                Flipper.Init(this);
            }

            if (Application.isPlaying) {
                UpdateCurrentSlice();

                if (PlayOnAwake) {
                    SetVelocity(DefaultVelocity);
                    Play();
                }
            }
        }

        public void UpdateFlipperOffset() {
            if (FlipperOffset != oldFlipperOffset) {
                oldFlipperOffset = FlipperOffset;

                // Rests the flipper just above the body: half the body's height, plus half the
                // flipper's height, plus FlipperOffset. Recomputed only when the offset has
                // changed since the last placement.
                Flipper.transform.localPosition = new Vector3(0.0f, RouletteBody.GetMaxBounds().extents.y + Flipper.GetBounds().size.y * 0.5f + FlipperOffset);
            }
        }

        protected virtual void NotifySliceCreated(RouletteSlice slice) { }

        void Update() {
            if (Playing && !IsPaused && Application.isPlaying) {
                if (FlipperOffset != oldFlipperOffset) { UpdateFlipperOffset(); }

                // Clearing the guard here lets exactly one slice refresh happen this frame,
                // whichever of UpdateRotation or the next line reaches it first.
                updatingSlice = false;
                UpdateRotation();
                UpdateCurrentSlice();
            }
        }

        private void UpdateRotation() {
            if (RouletteBody) {
                // SetVelocity's constant mode and the Stable phase both simply turn the body at
                // Velocity degrees per second.
                if (IsConsVelocity || state == AnimationState.Stable) {
                    RotateBody(Velocity * Time.deltaTime);
                }
                else {
                    if (state != AnimationState.Stable) {
                        if (state == AnimationState.Acceleration) {
                            // The frame that reaches the peak clamps the speed and switches to
                            // Stable without rotating.
                            if (Velocity >= maxVelocity) {
                                Velocity = maxVelocity;
                                state = AnimationState.Stable;

                                if (OnSpinMax != null) { OnSpinMax(); }
                            }
                            else {
                                // Uses real time since startup, so progress toward the peak keeps
                                // counting through pauses, and accTime seconds after Spin the
                                // speed reaches maxVelocity with quint ease-out.
                                float t = Mathf.Clamp01((Time.realtimeSinceStartup - animStartTime) / animaTime);
                                Velocity = Mathf.Lerp(0.0f, maxVelocity, Tweener.EaseOut(Tweener.EasingFunction.Quint, t));

                                RotateBody(Velocity * Time.deltaTime);
                            }
                        }
                        
                        if (state == AnimationState.Deceleration) {
                            if (stopping) {
                                stopping = false;
                                // Worked example: target angle 90, extraTurns 3 gives 3·360+90 =
                                // 1170 degrees. With 30-degree slices, rndAngle is 6, so a
                                // clockwise wheel adds between 0 and 6 more degrees and a
                                // counter-clockwise wheel subtracts up to 6.
                                float to = GetSliceAngle(targetSliceId);
                                if (to < 0) { to += 360; }
                                // remappedPower lies in 1–6 from Spin and is rescaled to
                                // 1–MaxSlowDownTurns extra full turns, so stronger spins run
                                // longer before stopping.
                                int extraTurns = Mathf.RoundToInt(remappedPower.Remap(1.0f, 6.0f, 1.0f, MaxSlowDownTurns));
                                targetAngles = (extraTurns <= 0 ? 0 : extraTurns * 360) + to;

                                float rndAngle = degreesPerSlice * 0.2f;
                                targetAngles += UnityEngine.Random.Range(!CWRotation ? -rndAngle : 0.0f, !CWRotation ? 0.0f : rndAngle);

                                accumAngles = 0.0f;
                            }

                            // Deceleration starts from maxVelocity, the spin's target speed, not
                            // from the current Velocity. Cubic ease-in keeps the wheel fast early
                            // and slows it toward MinVelocity as accumAngles approaches
                            // targetAngles.
                            float perc = accumAngles / targetAngles;
                            Velocity = Mathf.Lerp(maxVelocity, MinVelocity, Tweener.EaseIn(Tweener.EasingFunction.Cubic, perc));
                            float frameAngle = Velocity * Time.deltaTime;
                            accumAngles += frameAngle;

                            // The final frame does not rotate; the current slice is refreshed
                            // before Stop so the selection matches the resting position.
                            if (targetAngles <= 0.0f || accumAngles >= targetAngles) {
                                UpdateCurrentSlice();
                                Stop();
                            }
                            else {
                                RotateBody(frameAngle);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Picks the slice whose top direction has the smallest absolute angle from the wheel's
        /// top, and marks only that slice current. Every slice is cleared first.
        /// </summary>
        private void UpdateCurrentSlice() {
            if (!updatingSlice) {
                updatingSlice = true;
                if (SliceList.Count > 0) {
                    float minSqrAngle = -1.0f;

                    for (int i = 0; i < SliceList.Count; i++) {
                        SliceList[i].SetCurrent(false);

                        // Once an exact 0 match is found, later slices are only cleared and no
                        // longer compared.
                        if (minSqrAngle != 0.0f) {
                            float sliceAngle = Mathf.Abs(GetSliceAngle(i));

                            if (minSqrAngle == -1.0f || sliceAngle < minSqrAngle) {
                                minSqrAngle = sliceAngle;
                                CurrentSlice = SliceList[i];
                            }
                        }
                    }

                    if (CurrentSlice != null) {
                        CurrentSlice.SetCurrent(true);
                    }
                }
            }
        }

        public float SignedAngle(Vector3 a, Vector3 b) {
            // Vector3.Angle is unsigned, 0 to 180; the z of the cross product supplies the sign,
            // giving a result from -180 to 180 in the XY plane.
            return Vector3.Angle(a, b) * Mathf.Sign(Vector3.Cross(a, b).z);
        }

        /// <summary>
        /// Signed angle, in the wheel's local space, from the wheel's up direction to the slice's
        /// up direction. It is negated for counter-clockwise wheels, so positive always means ahead
        /// in the turning direction. Out-of-range ids give 0.
        /// </summary>
        public float GetSliceAngle(int sliceId) {
            if (sliceId >= 0 && sliceId < SliceList.Count) {
                Vector3 v = transform.InverseTransformDirection(transform.up);
                Vector3 w = transform.InverseTransformDirection(SliceList[sliceId].transform.up);

                return (!CWRotation ? -1.0f : 1.0f) * v.AngleSigned(w);
            }

            return 0.0f;
        }

        private void RotateBody(float rotation) {
            if (RouletteBody != null) {
                // Positive amounts turn the body in the configured direction: clockwise uses a
                // negative angle about the forward axis.
                RouletteBody.transform.Rotate(Vector3.forward, (!CWRotation ? 1.0f : -1.0f) * rotation, Space.Self);
            }
        }

        /// <summary>
        /// Puts the wheel in constant-speed mode. maxVelocity is also set so that a later StopAt
        /// decelerates from this speed.
        /// </summary>
        public void SetVelocity(float velocity) {
            Velocity = velocity;
            maxVelocity = velocity;
            IsConsVelocity = true;
        }

        public virtual void Play() {
            // Calls while already playing change nothing and do not raise OnSpined again.
            if (!Playing) {
                Playing = true;
                IsPaused = false;
                this.enabled = true;

                for (int i = 0; i < SliceList.Count; i++) {
                    SliceList[i].Reset();
                    SliceList[i].SetKnobCollision(true);
                }

                if (Flipper != null) {
                    Flipper.SetCollisions(true);
                }

                if (OnSpined != null) { OnSpined(); } 
            }
        }

        public virtual void Stop() {
            if (Playing) {
                Playing = false;
                IsPaused = false;

                if (CurrentSlice != null) {
                    // The selected slice is marked before the listeners run, so handlers see it
                    // selected.
                    CurrentSlice.SetSelected();
                }

                for (int i = 0; i < SliceList.Count; i++) {
                    SliceList[i].SetKnobCollision(false);
                }

                if (Flipper != null) {
                    Flipper.SetCollisions(false);
                }

                if (OnSliceSelected != null) {
                    OnSliceSelected(CurrentSlice);
                }

                if (OnEndedSpinning != null) { OnEndedSpinning(); }
            }
        }

        public void Pause() {
            if (Playing) {
                // Only freezes Update; no state is reset, so Resume continues from the same phase.
                IsPaused = true;
            }
        }

        public void Resume() {
            if (Playing) {
                IsPaused = false;
            }
        }

        public void SetCollision(bool enable) {
            if (Flipper != null) {
                Flipper.SetCollisions(enable);
            }
        }

        public void SnapTo(int sliceId) {
            float to = GetSliceAngle(sliceId);

            if (RouletteBody != null) {
                // Rotating by the slice's angle brings that slice's top onto the wheel's top.
                RotateBody(to);
            }

            // Cleared so the refresh below runs even if one already happened this frame.
            updatingSlice = false;
            UpdateCurrentSlice();
        }

        public void SnapToCurrent() {
            if (CurrentSlice != null) {
                SnapTo(CurrentSlice.SliceId);
            }
        }

        public void SpinRandom(int min = 1, int max = 10) {
            // The int Range excludes max, so the defaults give powers 1–9; acceleration takes
            // 1.5–3 seconds.
            Spin(UnityEngine.Random.Range(min, max), UnityEngine.Random.Range(1.5f, 3.0f));
        }

        /// <summary>
        /// Ignored for power 0 or less. The power is remapped from 1–10 to 1–6 and multiplies
        /// MaxVelocity to give the peak speed.
        /// </summary>
        public void Spin(int power, float accTime = 2.0f) {
            if (power > 0) {
                spinPower = power;
                remappedPower = spinPower.Remap(1.0f, 10.0f, 1.0f, 6.0f);
                IsConsVelocity = false;
                stopping = false;
                state = AnimationState.Acceleration;
                maxVelocity = MaxVelocity * remappedPower;
                Velocity = 0.0f;
                animaTime = accTime;
                animStartTime = Time.realtimeSinceStartup;

                Play();
            }
        }

        public void StopAt(int sliceId) {
            if (sliceId >= 0 && sliceId < SliceList.Count) {
                // Accepted only while speeding up, turning steadily or in constant mode; during an
                // ongoing deceleration the call is ignored.
                if (state == AnimationState.Stable || state == AnimationState.Acceleration || IsConsVelocity) {
                    targetSliceId = sliceId;
                    stopping = true;
                    IsConsVelocity = false;
                    state = AnimationState.Deceleration;
                }
            }
        }

        public void StopAtRandom() {
            if (SliceList.Count > 0) {
                StopAt(SliceList.PickRandom().SliceId);
            }
        }

        public void ShowPositions() {
            IsShowingPositions = true;
            UpdatePositions();
        }

        public void HidePositions() {
            IsShowingPositions = false;
            UpdatePositions();
        }

        public void TogglePositions() {
            IsShowingPositions = !IsShowingPositions;
            UpdatePositions();
        }

        private void UpdatePositions() {
            for (int i = 0; i < SliceList.Count; i++) {
                var slice = SliceList[i];
                if (slice) {
                    slice.ShowPosition(IsShowingPositions);
                }
            }
        }
    }
}
