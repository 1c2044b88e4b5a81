namespace TaldaRio
{
	using UnityEngine;
	using System;
	using TaldaRio.Extensions;

	/// <summary>
	/// Class that manages the custom slider used by the CreateGamePopup.
	/// </summary>
	public class CreateGameSlider : Node
	{
		/// <summary>
		/// The touched delegate.
		/// </summary>
		public Action<CreateGameSlider> OnTouchedDelegate;

		private tk2dSprite bgProgressBar;
		/// <summary>
		/// The size of the background progress bar.
		/// </summary>
		private Vector2 bgProgressBarSize;
		private tk2dSprite buttonProgressBar;
		private tk2dSprite imageProgressBarFull;
		private Vector2 imageProgressBarFullSize;
		private tk2dSprite imageProgressBarEmpty;
		private Vector2 imageProgressBarEmptySize;
		private float offset;
		/// <summary>
		/// Overwritten by Init; bar width is divided into numSlices equal steps.
		/// </summary>
		private int numSlices = 99;
		/// <summary>
		/// Whether the bar is being moved.
		/// </summary>
		private bool movingBar = false;
		
		/// <summary>
		/// Init the slider updating its components.
		/// </summary>
		/// <param name="numSlices">Number slices.</param>
		public void Init(int numSlices)
		{
			bgProgressBar = this.GetComponent<tk2dSprite>();
			bgProgressBarSize = bgProgressBar.GetBounds().size;

			buttonProgressBar = GetChildSprite("ButtonProgressBar");

			imageProgressBarFull = GetChildSprite("ImageProgressBarFull");
			imageProgressBarFullSize = imageProgressBarFull.GetBounds().size;

			imageProgressBarEmpty = GetChildSprite("ImageProgressBarEmpty");
			imageProgressBarEmptySize = imageProgressBarEmpty.GetBounds().size;

			// Runs before numSlices and offset are set, but UpdateBg uses only sizes and
			// positions.
			this.UpdateBg();

			this.numSlices = numSlices;
			// Step width; e.g. a 200-unit bar with 4 slices gives 50 per step. Zero or negative
			// slices make the whole bar one step.
			offset = (numSlices <= 0) ? bgProgressBarSize.x : (bgProgressBarSize.x / numSlices);
		}

		/// <summary>
		/// Moves the slider button and a specific element amount in the bar where the button is positioned.
		/// </summary>
		private void Update()
		{
			// Detect touch move event
			if (Input.touchCount > 0)
			{
				Touch touch = Input.GetTouch(0);

				Vector3 pos = Camera.main.ScreenToWorldPoint(touch.position);
				Vector2 point = new Vector2(pos.x, pos.y);

				// Once a drag starts on the slider it keeps following the finger even outside the
				// slider.
				if (ContainsPoint(point) || movingBar)
				{
					movingBar = true;
					Vector2 newPos = new Vector2(point.x, buttonProgressBar.transform.position.y);
					// Check if valid point
					if (ContainsPoint2(newPos)) 
					{
						// Set new position of the button
						buttonProgressBar.transform.position = newPos;
					}

					// Activate
					Activate();

					// Update background (background bar and empty bar)
					UpdateBg();

					if (touch.phase == TouchPhase.Ended)
					{
						// Move the button to the closest point and round its position to correspond a valid element in the cannon
						MoveToClosestPosition();
						movingBar = false;
					}
				}
			}
		}

		/// <summary>
		/// Determines whether this body contains the specified point.
		/// </summary>
		/// <param name="pos">Position.</param>
		/// <returns><c>true</c> if this instance contains the point; otherwise, <c>false</c>.</returns>
		protected bool ContainsPoint(Vector2 pos)
		{
			Collider2D[] skipped = new Collider2D[4] ;
			int colidersNum = Physics2D.OverlapPointNonAlloc(pos, skipped) ;
			
			for (int i = 0; i < colidersNum; i++) {
				if (this.collider2D == skipped [i]) {
					return true;
				}

			}
			return false;
		}


		public virtual bool ContainsPoint2(Vector2 point)
		{
			return GetScaledBounds().Contains2D(point);
		}

		/// <summary>
		/// Updates the background and the empty bar.
		/// </summary>
		private void UpdateBg()
		{
			{
				// Set position and sprite background

				// Get button position
				Vector3 locPos = buttonProgressBar.transform.localPosition;
				float pos = locPos.x;
				imageProgressBarFull.transform.localPosition = new Vector2(0 - bgProgressBarSize.x/2, 0);
				float fullWidth = pos - imageProgressBarFull.transform.localPosition.x;
				// The y scale of 6 is fixed; x stretches the fill from the left edge to the
				// handle.
				imageProgressBarFull.transform.localScale = new Vector2(fullWidth / imageProgressBarFullSize.x, 6);
				imageProgressBarFull.transform.localPosition = new Vector2 (imageProgressBarFull.transform.localPosition.x + fullWidth/2, imageProgressBarFull.transform.localPosition.y);

				imageProgressBarEmpty.transform.localPosition = new Vector2(0 + bgProgressBarSize.x/2, 0);
				locPos = imageProgressBarEmpty.transform.localPosition;
				// The empty part spans from the handle to the right edge, mirroring the full part.
				float emptyWidth = locPos.x - pos;
				imageProgressBarEmpty.transform.localScale = new Vector2(emptyWidth / imageProgressBarEmptySize.x, 6);
				imageProgressBarEmpty.transform.localPosition = new Vector2 (imageProgressBarEmpty.transform.localPosition.x - emptyWidth/2, imageProgressBarEmpty.transform.localPosition.y);
			}
		}

		/// <summary>
		/// Gets the closest slice.
		/// </summary>
		/// <returns>The closest slice.</returns>
		public int GetClosestSlice()
		{
			float posX = buttonProgressBar.transform.localPosition.x;
			float interger = (posX + bgProgressBarSize.x/2) / offset;
			// Handle x is shifted so the left edge is 0; e.g. x = 10 on a 200-wide bar with offset
			// 50 gives 110/50 = 2.2, rounded to slice 2.
			int close = (int)Math.Round(interger);

			if (close > numSlices) {
				close = numSlices;
			}

			return close;
		}

		/// <summary>
		/// Moves to closest position.
		/// </summary>
		private void MoveToClosestPosition()
		{
			int close = this.GetClosestSlice();

			// Move the button to the closest position and set new position
			MoveToClosestPosition (close);
		}

		/// <summary>
		/// Moves the button to the closest position and set the button new position
		/// </summary>
		/// <param name="closestSlice">Closest slice.</param>
		public void MoveToClosestPosition(int closestSlice)
		{
			if (closestSlice < 0) {
				closestSlice = 0;
			}

			if (closestSlice > numSlices) {
				closestSlice = numSlices;
			}

			// With no slices the handle goes to step 1, the right end, since offset then equals
			// the bar width.
			if (numSlices <= 0) {
				closestSlice = 1;
			}


			float closest = (offset * closestSlice) - (bgProgressBarSize.x / 2);

			Vector2 newPos = new Vector2 (closest, buttonProgressBar.transform.localPosition.y);
			// Update position in UI
			buttonProgressBar.transform.localPosition = newPos;
			// Update sprites

			UpdateBg();
			// Listeners are notified after snapping so they read the final slice.
			Activate();
		}

		/// <summary>
		/// Invoke listener event corresponding this slice.
		/// </summary>
		protected void Activate()
		{
			if (OnTouchedDelegate != null)
			{
				OnTouchedDelegate(this);
			}
		}
	}
}
