/*
 * A flipper resting against the wheel's knobs. Roulette calls Init, and a trigger contact, while
 * collisions are on, kicks it sideways in proportion to the wheel speed. LateUpdate swings it out
 * to FlipperLimit degrees, sends it back at FlipperDrag, and stops it once it passes its rest
 * angle. Each kick may emit particles and plays the impact sound at most once per
 * EffectsTimeThreshold seconds.
 */
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;

namespace TaldaRio {
    public class RouletteFlipper : Node {

        public string ImpactSound = "Common/Audio/roulette-flipper-impact";
        public int MinBurst = 10;
        public int MaxBurst = 20;
        public float EffectsTimeThreshold;

        private Roulette roulette = null;
        private bool animate = false;
        private float velocity = 0.0f;
        private float prevRotation = 0.0f;
        private ParticleSystem impactFX = null;
        private AudioSource impactSource = null;
        private float lastEffectsTime;

        protected override void OnAwake() {
            base.OnAwake();

            // Stays inert until Roulette enables collisions in Play.
            SetCollisions(false);
            impactSource = PersistentSingleton<AudioManager, ShowInHierarchy>.GetInstance().LoadSound(ImpactSound, false);
        }

        protected override void OnDie() {
            base.OnDie();

            if (impactSource) { Utils.Destroy(impactSource); }
        }

        public void Init(Roulette roulette) {
            this.roulette = roulette;
            impactFX = GetChildWidget<ParticleSystem>("FlipperFX");
            if (impactFX != null) {
                // With a zero rate the particle system emits nothing on its own; particles appear
                // only through the manual Emit bursts.
                impactFX.emissionRate = 0.0f;
                impactFX.gameObject.SetSortingLayer(this.GetSortingLayer());
                // One order above the flipper, so the particles draw in front of it.
                impactFX.gameObject.SetSortingOrder(this.GetSortingOrder() + 1);
            }
        }

        void OnTriggerEnter(Collider other) {
            if (HasCollisions()) {
                // Needs Init to have run, since the kick reads the wheel's speed; three times the
                // wheel's velocity in degrees per second.
                velocity = roulette.Velocity * 3.0f;
                animate = true;
                PlayFlipperFX();
            }
        }

        void LateUpdate() {
            if (animate) {
                // The previous angle is kept so the checks below can detect crossing the limit or
                // wrapping past 0/360 within a single frame.
                prevRotation = transform.localRotation.eulerAngles.z;
                transform.Rotate(Vector3.forward, (!roulette.CWRotation ? -1.0f : 1.0f) * velocity * Time.deltaTime, Space.Self);

                if (velocity > 0.0f) {
                    // Outbound swing: for a clockwise wheel with limit 60, going from 55 to 62
                    // clamps to 60 and reverses at FlipperDrag, -200 by default. Counter-clockwise
                    // mirrors this around 360.
                    if ((roulette.CWRotation && prevRotation.InRange(0.0f, roulette.FlipperLimit) && transform.localRotation.eulerAngles.z >= roulette.FlipperLimit) || 
                        (!roulette.CWRotation && prevRotation.InRange(360.0f - roulette.FlipperLimit, 360.0f) && transform.localRotation.eulerAngles.z <= 360.0f - roulette.FlipperLimit)) {
                        transform.localRotation = Quaternion.Euler(0.0f, 0.0f, (!roulette.CWRotation ? 360.0f - roulette.FlipperLimit : roulette.FlipperLimit));
                        velocity = roulette.FlipperDrag;
                    }
                }
                else {
                    // Return swing: for a clockwise wheel, going from 3 to 358 wraps below zero,
                    // so the flipper stops at its rest angle.
                    if ((roulette.CWRotation && prevRotation.InRange(0.0f, roulette.FlipperLimit) && transform.localRotation.eulerAngles.z.InRange(roulette.FlipperLimit, 360.0f)) ||
                        (!roulette.CWRotation && prevRotation.InRange(360.0f - roulette.FlipperLimit, 360.0f) && transform.localRotation.eulerAngles.z.InRange(0.0f, 360.0f - roulette.FlipperLimit))) {
                        animate = false;
                        transform.localRotation = Quaternion.Euler(0.0f, 0.0f, (!roulette.CWRotation ? 360.0f : 0.0f));
                        velocity = 0.0f;
                    }
                }

                // FX
                if (impactFX != null) {
                    impactFX.transform.localRotation = Quaternion.Euler((!roulette.CWRotation ? 325.0f : 215.0f), 90.0f, 0.0f);
                }
            }

            // Runs every frame, animating or not: keeps only the z rotation and pins the flipper
            // to its starting position so contacts cannot push it off.
            transform.localRotation = Quaternion.Euler(0.0f, 0.0f, transform.rotation.eulerAngles.z);
            transform.localPosition = InitialPosition;
        }

        private void PlayFlipperFX() {
            if (roulette.IsHighPowerSpin) {
                // The int Range excludes its upper bound, so adding 1 makes MaxBurst reachable: 10
                // to 20 particles by default.
                impactFX.Emit(Random.Range(MinBurst, MaxBurst + 1));
            }

            float currentTime = Time.time;

            // Uses scaled game time, so rapid repeated contacts replay the sound at most once per
            // threshold.
            if (currentTime - lastEffectsTime > EffectsTimeThreshold) {
                lastEffectsTime = currentTime;

                if (impactSource != null) {
                    PersistentSingleton<AudioManager, ShowInHierarchy>.GetInstance().PlaySound(impactSource, -1.0f, true);
                }
            }
        }
    }
}
