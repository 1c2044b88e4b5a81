/*
 * One slice of a Roulette wheel. Init stores the wheel and the slice's index, finds the label,
 * sprite, knob and position label under it, and draws it. SetCurrent, SetSelected and Reset change
 * the flags and redraw through UpdateSlice, whose colour and text come from overridable methods.
 * The knob's collisions are switched by the wheel as it plays and stops.
 */
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;

namespace TaldaRio {
    public class RouletteSlice : Node {

        public Color NormalColor = new Color32(144, 195, 212, 255);
        public Color CurrentColor = new Color32(195, 144, 212, 255);
        public Color SelectedColor = new Color32(161, 212, 144, 255);

        public int SliceId { get; private set; }
        public bool IsCurrent { get; private set; }
        public bool IsSelected { get; private set; }

        protected Roulette roulette;
        protected RouletteKnob knob;
        protected tk2dTextMesh labelSlice;
        protected tk2dSprite spriteSlice;
        private tk2dTextMesh labelSlicePosition = null;

        public virtual void Init(Roulette roulette, int id) {
            this.roulette = roulette;
            this.SliceId = id;
            this.labelSlice = GetChildLabel("LabelSlice");
            this.spriteSlice = GetComponent<tk2dSprite>();
            // The knob is looked up by name from the index, for example "Knob3" for slice 3.
            this.knob = GetChildWidget<RouletteKnob>(string.Format("Knob{0}", SliceId.ToString()));
            SetKnobCollision(false);
            this.labelSlicePosition = GetChildLabel("LabelSlicePosition");

            if(this.labelSlicePosition) {
                this.labelSlicePosition.text = SliceId.ToString();
                // The index label starts hidden; the wheel's ShowPositions, HidePositions and
                // TogglePositions drive it through ShowPosition.
                this.labelSlicePosition.SetActive(false);
            }

            UpdateSlice();
        }

        public void ShowPosition(bool show) {
            if(this.labelSlicePosition) {
                this.labelSlicePosition.SetActive(show);
            }
        }

        public virtual void Reset() {
            IsCurrent = false;
            IsSelected = false;
            UpdateSlice();
        }

        public void SetCurrent(bool isCurrent) {
            IsCurrent = isCurrent;
            UpdateSlice();
        }

        public void SetSelected() {
            IsSelected = true;
            UpdateSlice();
            // Redraws first, then calls the empty hook that subclasses override for selection
            // effects.
            OnSelected();
        }

        protected virtual void UpdateSlice() {
            if (labelSlice != null) {
                labelSlice.text = GetLabelText();
            }

            if (spriteSlice != null) {
                spriteSlice.color = GetSliceColor();
            }
        }

        protected virtual Color GetSliceColor() {
            // Selected takes priority over current, and current over normal.
            return (!IsSelected ? (!IsCurrent ? NormalColor : CurrentColor) : SelectedColor);
        }

        protected virtual string GetLabelText() {
            return SliceId.ToString();
        }

        public virtual void OnSelected() { }

        public void SetKnobCollision(bool enable) {
            // Applies the setting to the knob through the Map extension.
            knob.Map((RouletteKnob k) => {
                k.SetCollisions(enable);
            });
        }
    }
}
