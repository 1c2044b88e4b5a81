/*
 * Knob button of a Slider. A touch starts a slide, and each move passes the pointer to the
 * parent's OnKnobMoved. Update watches for the first touch ending, or the mouse button being up,
 * to finish the slide, tell the parent and release the button.
 */
using UnityEngine;
using TaldaRio;

namespace TaldaRio
{
    public class SliderButton : Button
    {
		bool isSliding = false;

		public Slider ParentSlider
		{ get; private set; }

		public void Init(Slider slider)
		{
			ParentSlider = slider;
		}

		public override void OnTouchBegan(Vector2 point)
		{
			base.OnTouchBegan(point);

			// The component is enabled only during a drag, so Update polls input just then;
			// OnSlidingEnded turns it off again.
			this.enabled = true;

			isSliding = true;
			MoveEventInside = true;
			Selected = false;
		}

		public override void OnTouchMoved(Vector2 point)
		{
			base.OnTouchMoved(point);

			if(isSliding && ParentSlider != null)
			{
				ParentSlider.OnKnobMoved(point);
			}
		}

		void Update()
		{
			if(ParentSlider != null && isSliding)
			{
				// Reads the first touch only; with no touch present, falls back to the mouse button.
				if(Input.touchCount > 0 ? Input.GetTouch(0).phase == TouchPhase.Ended : !Input.GetMouseButton(0))
					OnSlidingEnded();
			}
		}

		void OnSlidingEnded()
		{
			isSliding = false;
			this.enabled = false;
			ParentSlider.OnKnobReleased();
			UnTouch();			
		}
	}
}
