/*
 * A wheel knob whose collisions start off; RouletteSlice turns them on and off.
 */
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;

namespace TaldaRio {
    public class RouletteKnob : Node {
        protected override void OnAwake() {
            base.OnAwake();

            SetCollisions(false);
        }
    }
}
