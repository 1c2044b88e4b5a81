namespace TaldaRio
{	
	using UnityEngine;

	/// <summary>
	/// A button component for scroll bars.
	/// </summary>
	public class ButtonScrollBar : Button
	{
		private static readonly float ELAPSED_TO_SELECT = 0.05f;
		/// <summary>
		/// Evaluated once when the class is first used, so later screen size changes are not
		/// reflected; 1% of screen width, e.g. 10 pixels on 1080.
		/// </summary>
		private static readonly float MAX_DISTANCE_TO_MOVED = Screen.width * 1 / 100;

		protected float timePressed;
		protected bool touchBegan;
		protected Vector2 touchPosBegan;

		protected override void OnAwake ()
		{
			base.OnAwake();

			touchBegan = false;
			timePressed = 0;
		}

		/// <summary>
		/// Check if touch begun.
		/// </summary>
		private void Update()
		{
			// Detect touch move event
			if (Input.touchCount > 0)
			{
				Touch touch = Input.GetTouch(0);

				if (touch.phase == TouchPhase.Moved)
				{
					// Only the first touch is tracked, and in world space to match ContainsPoint.
					Vector3 pos = Camera.main.ScreenToWorldPoint(touch.position);
					Vector2 point = new Vector2(pos.x, pos.y);
					// Check if the touch move event is valid
					ScrollTouchMoved(point);
				}
			}

			// Activate when button is being touched
			if (touchBegan && !Selected)
			{
				timePressed += Time.deltaTime;
				// A press counts only after 0.05 seconds without moving, so a drag starting on the
				// button scrolls instead of pressing it.
				if (timePressed >= ELAPSED_TO_SELECT)
				{
					OnContinuedTouch ();
				}
			}
		}

		/// <seealso cref="TaldaRio.Button.OnTouchBegan(Vector2)"/>
		public override void OnTouchBegan(Vector2 point)
		{
			// check if the button is already being pressed
			if (!IsTouched() && !Disabled)
			{
				timePressed = 0;
				touchBegan = true;
				touchPosBegan = point;
			}
		}

		protected virtual void OnContinuedTouch()
		{
			// Calls Button's began handler directly, skipping this class's deferring override.
			base.OnTouchBegan(touchPosBegan);
		}

		protected void ScrollTouchMoved(Vector2 point)
		{
			if (HasMoved(point) && IsTouched())
			{
				// The button has been moved, theorically it must have a ScrollBar as a parent object
				OnTouchMoved(point);
			}
		}

		/// <seealso cref="TaldaRio.Button.OnTouchMoved(Vector2)"/>
		public override void OnTouchMoved(Vector2 point)
		{
			base.OnTouchMoved(point);

			// Reset touch began flag
			touchBegan = false;
			timePressed = 0;
		}

		/// <seealso cref="TaldaRio.Button.OnTouchEnded(Vector2)"/>
		public override void OnTouchEnded(Vector2 point)
		{
			// Check if the button was being touched previously and if it's not disable
			if (IsTouched() && !Disabled) {
				
				base.OnTouchEnded(point);

				// Reset touch began flag
				touchBegan = false;
				timePressed = 0;

				if(BlockInput) {
					
					// Block input for now
					GameController.GetCurrentScene().BlockInput();
				}
			}
		}

		/// <summary>
		/// Check if button is being touched
		/// </summary>
		/// <returns><c>true</c> if this instance is touched; otherwise, <c>false</c>.</returns>
		protected virtual bool IsTouched()
		{
			return touchBegan || Selected;
		}

		/// <summary>
		/// Check if the new position has a valid difference from the old position
		/// </summary>
		/// <param name="newPos">The new position</param>
		/// <returns>Whether the new position has valid difference from old position</returns>
		protected virtual bool HasMoved (Vector2 newPos)
		{
			// Leaving the button area or drifting past the threshold both count as a scroll.
			return !ContainsPoint(newPos) || Mathf.Abs(Vector2.Distance(newPos, touchPosBegan)) > MAX_DISTANCE_TO_MOVED;
		}
	}

}
