using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio
{
	/// <summary>
	/// Spinner over a fixed list of allowed numbers; the current position is kept as an index into
	/// Values, not as the value itself.
	/// </summary>
	public class RangeSpinnerWidget : Widget
	{
        public delegate bool NewValueValidatorDelegate(long newValue);
        public delegate void OnValueChangedDelegate(long newValue);

		public int[] Values = new int[0];
		public bool CycleLeft;
		public bool CycleRight;
		bool inited;

		public Button ButtonLeft { get; private set; }
		public Button ButtonRight { get; private set; }
		public tk2dTextMesh LabelValue { get; private set; }
		public int MaxValue { get { return Values[Values.Length - 1]; } }
		public int MinValue { get { return Values[0]; } }
		/// <summary>
		/// An empty Values reads as 0 here, while MinValue and MaxValue index the array and throw
		/// when it is empty.
		/// </summary>
		public int CurrentValue { get { return Values.Length <= 0 ? 0 : Values[CurrentValueIndex]; } }
		public int CurrentValueIndex { get; private set; }

        // Validator should return true for valid and false falue for invalid value.
        // When TryUpdate method is invoked listener will add new value only after
        // all validators will return tru for new value.
        event NewValueValidatorDelegate newValueValidator = null;
        public event NewValueValidatorDelegate NewValueValidator
        {
            add { newValueValidator += value; }
            remove { newValueValidator -= value; }
        }

        event OnValueChangedDelegate onValueChanged = null;
        public event OnValueChangedDelegate OnValueChanged
        {
            add { onValueChanged += value; }
            remove { onValueChanged -= value; }
        }

		protected override void OnAwake()
		{
			base.OnAwake();
			Init();
		}

		void Init()
		{
			// Init runs once; a second call keeps the existing buttons and index.
			if (inited)
				return;
			
			ButtonLeft = GetChildButton("ButtonLeft").Map(b => {
				b.OnTouched = (obj) => TryUpdateValue(false);
			});
			
			ButtonRight = GetChildButton("ButtonRight").Map(b => {
				b.OnTouched = (obj) => TryUpdateValue(true);
			});

			LabelValue = GetChildLabel("LabelValue");
			inited = true;
			CurrentValueIndex = 0;
		}

		public bool TryUpdateValue(bool right)
		{
			int step = GetNextPosibleStep(right);
			return TryUpdateValue(step);
		}

		/// <summary>
		/// Only the upper bound is checked; a negative index, such as the -1 the search helpers can
		/// return, throws on the array access.
		/// </summary>
		public bool TryUpdateValue(int newIndex)
		{
			if (newIndex >= Values.Length)
				return false;

			int newValue = Values[newIndex];

			// Every registered validator runs, but a multicast delegate yields only the last one's
			// result, so that result alone decides.
			if (newValueValidator != null && !newValueValidator(newValue))
				return false;

			CurrentValueIndex = newIndex;
			
			// Both buttons are re-evaluated because moving one step can open or close either edge.
			FetchNavigationButtonState(false); FetchNavigationButtonState(true);

			LabelValue.text = newValue.ToStringLocale();

			onValueChanged.Map( deleg => deleg(newValue) );
			
			return true;
		}

		public void TryUpdateMaxPossibleValue()
		{
			// Steps right until a move is refused; with CycleRight set it may wrap to the bottom,
			// so the loop count, not the edge, bounds it.
			for (int current = CurrentValueIndex; current < Values.Length; ++current)
				if (!TryUpdateValue(true))
					break;
		}

		public void TryEnableButtons()
		{
			FetchNavigationButtonState(false); FetchNavigationButtonState(true);
		}

		public void DisableButtons()
		{
			ButtonLeft.Disable();
			ButtonRight.Disable();
		}

		void FetchNavigationButtonState(bool right)
		{
			int step = GetNextPosibleStep(right);

			Button gbtn = right ? ButtonRight : ButtonLeft;
			// A step that lands back on the current index, or finds nothing (-1), leaves that
			// button disabled.
			bool enable_condition = step != CurrentValueIndex && step != -1;
			
			gbtn.Enable(enable_condition);
		}

		int FindFirstPossibleFromBottom()
		{
			for (int step = 0; step < Values.Length; ++step) {
				int newValue = Values[step];

				if (newValueValidator != null && !newValueValidator(newValue))
					continue;
				
				return step;
			}
			
			return -1;
		}

		int FindFirstPossibleFromTop()
		{
			// The loop stops before index 0, so from the top the first value is never found.
			for (int step = Values.Length - 1; step > 0; --step) {
				int newValue = Values[step];
				
				if (newValueValidator != null && !newValueValidator(newValue))
					continue;
				
				return step;
			}
			
			return -1;
		}

		int GetNextPosibleStep(bool right)
		{
			int dir_coef = right ? 1 : -1;
			int delta = CurrentValueIndex + dir_coef;

			// we go right but reaching the top
			if (right && delta >= Values.Length)
			{
				if (!CycleRight)
					return CurrentValueIndex;
				
				int step = FindFirstPossibleFromBottom();
				// Wrapping to the bottom with nothing valid falls back to the last index, where
				// TryUpdateValue runs the validators again.
				return step == -1 ? Values.Length - 1 : step;
			}
			
			// we go left but reaching the botom
			if (!right && delta < 0)
			{
				if (!CycleLeft)
					return CurrentValueIndex;
				
				int step = FindFirstPossibleFromTop();
				return step == -1 ? 0 : step;
			}
			
			int newValue = Values[delta];
			
			if (newValueValidator != null && !newValueValidator(newValue))
				return !right ? FindFirstPossibleFromBottom() : FindFirstPossibleFromTop();
			
			return delta;
		}
	}
}
