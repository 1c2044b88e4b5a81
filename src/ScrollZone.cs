using System;
using UnityEngine;
using TaldaRio;

/// <summary>
/// Drag-to-scroll area: follows the touch while dragging, then coasts with decaying speed and
/// springs back inside the scroll limits once released.
/// </summary>
public class ScrollZone : Widget
{
	/// <summary>
	/// Compared against per-frame movement scaled by Time.deltaTime, e.g. at 60 fps a move must
	/// exceed about 13.3 px in one frame to start a drag.
	/// </summary>
	const float SCROLL_PX_PER_SECOND_THRESHOLD = 800.0f; // scrolling speed when moved less than this amount (of pixels per second) will not mark object as being dragged so touch and click images will not apply, thus looks more responsive

	// Scroll callback
	public Action<ScrollZone> OnScrolled;

	// Callback delegate
	public Func<Vector2, bool> OnContainsPoint;

	// Scroll pixels
	private Vector2 displacement = Vector2.zero;
	private Vector2 scrollPosition = Vector2.zero;
	private Vector2 dragSpeed = Vector2.zero;

	/// <summary>
	/// Fraction of speed removed each frame while coasting; clamped to 0..0.99 when used, so 0.5
	/// halves the speed every frame and coasting always stops.
	/// </summary>
	public float DragSlowdown = 0.5f;

	// Scroll limits
	public bool ShouldLimitScroll = false;
	// Expected X scroll limits
	public Vector2 ScrollLimitsX = Vector2.zero;
	// Expected Y scroll limits
	public Vector2 ScrollLimitsY = Vector2.zero;
	// Distance allowed to exceed limits for spring effect
	public Vector2 ScrollLimitsSpringDistance = Vector2.zero;
	// Spring effect deceleration factor
	public float ScrollLimitsSpringForce = 0.1f;

	// Smallest distance that counts as movement
	public float ScrollMovementMinimum = 0.0f;

	// Touch events
	private Vector2 lastTouchPosition = Vector2.zero;
	private Vector2 lastScrollZonePosition;

	public Vector2 Displacement { get { return displacement; } }
	public Vector2 ScrollPosition { get { return scrollPosition; } set { scrollPosition = value; } }
	public Vector2 DragSpeed { get { return dragSpeed; } }
	public bool IsDragging { get; private set; }


	public bool IsMoving
	{
		get
		{
			// Compares a squared length, so a minimum of 4 means movement must exceed 2 units.
			return displacement.sqrMagnitude > ScrollMovementMinimum;
		}
	}

	protected override void OnStart()
	{
		base.OnStart();
	}

	void Update()
	{
		if (!IsDragging)
		{
			// Distance back to the nearest limit per axis; stays zero while inside limits or when
			// limits are off.
			Vector2 limitSpring = Vector2.zero;

			if (ShouldLimitScroll == true)
			{
				// Check limits on x axis
				{
					if (scrollPosition.x < ScrollLimitsX.x)
					{
						limitSpring.x = (ScrollLimitsX.x - scrollPosition.x);
					}

					if (scrollPosition.x > ScrollLimitsX.y)
					{
						limitSpring.x = (ScrollLimitsX.y - scrollPosition.x);
					}
				}

				// Check limits on y axis
				{
					if (scrollPosition.y < ScrollLimitsY.x)
					{
						limitSpring.y = (ScrollLimitsY.x - scrollPosition.y);
					}

					if (scrollPosition.y > ScrollLimitsY.y)
					{
						limitSpring.y = (ScrollLimitsY.y - scrollPosition.y);
					}
				}
			}

			// 'Spring' limiter
			if (limitSpring.sqrMagnitude > 0.5f)
			{
				dragSpeed = (ScrollLimitsSpringForce) * limitSpring;
			}

			// Below this squared speed coasting ends and the remaining offset is snapped away in
			// one step.
			if (dragSpeed.sqrMagnitude > 0.5f)
			{
                dragSpeed = (1.0f - Mathf.Clamp(DragSlowdown, 0.0f, 0.99f)) * dragSpeed;
                displacement = dragSpeed * Time.deltaTime;
				UpdateScroll();
			}
			else
			{
				// Final snap: puts the position exactly on the limit instead of leaving the small
				// leftover the spring could not close.
				if (ShouldLimitScroll == true)
				{
					// Check limits on x axis
					{
						if (scrollPosition.x < ScrollLimitsX.x)
						{
							displacement.x = (ScrollLimitsX.x - scrollPosition.x);
						}

						if (scrollPosition.x > ScrollLimitsX.y)
						{
							displacement.x = (ScrollLimitsX.y - scrollPosition.x);
						}
					}

					// Check limits on y axis
					{
						if (scrollPosition.y < ScrollLimitsY.x)
						{
							displacement.y = (ScrollLimitsY.x - scrollPosition.y);
						}

						if (scrollPosition.y > ScrollLimitsY.y)
						{
							displacement.y = (ScrollLimitsY.y - scrollPosition.y);
						}
					}
				}

				if (displacement.sqrMagnitude > 0.0f)
				{
					UpdateScroll();
				}

				// Both are cleared so the next frame starts at rest and a later release does not
				// inherit old speed.
				dragSpeed = Vector2.zero;
				displacement = Vector2.zero;
			}
		}
	}

	public override bool ContainsPoint(Vector2 point)
	{
		// Callback
		if(OnContainsPoint != null) return OnContainsPoint(point);

		// With no callback the whole screen counts as inside the zone.
		return true;
	}

	public override void OnTouchBegan(Vector2 touchPos)
	{
		base.OnTouchBegan(touchPos);

		// Keeps move events arriving even when the touch leaves the widget bounds.
		MoveEventInside = true;

		// Reset 'last point'
		lastTouchPosition = touchPos;
		lastScrollZonePosition = this.transform.position;
	}

	public override void OnTouchMoved(Vector2 touchPos)
	{
		// Determine the movement of this point in the visual space
		base.OnTouchMoved(touchPos);

		// Verify tahat the movement we are getting is real
		float lockMovement = 0;
		// Any nonzero X limit selects horizontal scrolling for the drag test; otherwise only
		// vertical movement can start a drag.
		if (ScrollLimitsX.x > 0 || ScrollLimitsX.y > 0 || ScrollLimitsX.x < 0 || ScrollLimitsX.y < 0)
		{
			lockMovement = touchPos.x - lastTouchPosition.x;
		}
		else
		{
			lockMovement = touchPos.y - lastTouchPosition.y;
		}
		
		float lockedMov = Mathf.Abs(lockMovement);
		// Start dragging ONCE when movement is greater than the threshold, after this we will stop checking threshold, just x or y until the touch is released
		if (IsDragging || lockedMov > SCROLL_PX_PER_SECOND_THRESHOLD * Time.deltaTime) // we do not want to flag it as dragging 'slow' movement as this will preventing buttons from being pressed
		{
			IsDragging = true;
			displacement.x = (touchPos.x - lastTouchPosition.x) / 1;
			displacement.y = (touchPos.y - lastTouchPosition.y) / 1;

			// lastTouchPosition advances only when movement registers, so tiny moves accumulate
			// until they count.
			if (IsMoving)
			{
				UpdateScroll();
				lastTouchPosition = touchPos;
			}
			else
			{
				displacement = Vector2.zero;
			}
		}
	}
	
	/// <summary>
	/// Applies displacement, clamps to limits widened by the spring distance, and derives the speed
	/// used for coasting after release.
	/// </summary>
	void UpdateScroll()
	{
		scrollPosition += displacement;

		if (ShouldLimitScroll == true)
		{
			// Spring effect
			float limit = ScrollLimitsX.x - ScrollLimitsSpringDistance.x;
			if (scrollPosition.x < limit)
			{
				// Displacement is reduced by the clamped amount so dragSpeed reflects only the
				// movement actually applied.
				displacement.x += (limit - scrollPosition.x);
				scrollPosition.x = limit;
			}

			limit = ScrollLimitsX.y + ScrollLimitsSpringDistance.x;
			if (scrollPosition.x > limit)
			{
				displacement.x += (limit - scrollPosition.x);
				scrollPosition.x = limit;
			}

			limit = ScrollLimitsY.x - ScrollLimitsSpringDistance.y;
			if (scrollPosition.y < limit)
			{
				displacement.y += (limit - scrollPosition.y);
				scrollPosition.y = limit;
			}

			limit = ScrollLimitsY.y + ScrollLimitsSpringDistance.y;
			if (scrollPosition.y > limit)
			{
				displacement.y += (limit - scrollPosition.y);
				scrollPosition.y = limit;
			}
		}

		// Speed in units per second; this becomes the coasting speed once the touch is released.
		dragSpeed = displacement / Time.deltaTime;

		// Callback
		if (OnScrolled != null && displacement.sqrMagnitude > 0.0f)
		{
			// Hack to untouch all buttons in sprite panel
			Button[] buttons = GetComponentsInChildren<Button>();
			// Releases every child button so a press that turned into a scroll does not also fire
			// as a click.
			foreach (var button in buttons)
			{
				button.UnTouch();
			}

			OnScrolled(this);
		}
	}

	/// <summary>
	/// Moves the content instantly by the given offset, still within the spring bounds, and leaves
	/// no coasting speed behind.
	/// </summary>
	public void ForceDisplacemet(Vector2 forcedDisp)
	{
		displacement = forcedDisp;
		UpdateScroll();
		displacement = Vector2.zero;
		dragSpeed = Vector2.zero;
	}

	public override void OnTouchEnded(Vector2 touchPos)
	{
		base.OnTouchEnded(touchPos);

		MoveEventInside = false;

		// Clearing this hands control to Update, which starts coasting and springing back.
		IsDragging = false;
	}
}
