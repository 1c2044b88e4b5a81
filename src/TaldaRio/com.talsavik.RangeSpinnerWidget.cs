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
		/// An index outside Values, such as the -1 the search helpers can return, is refused.
		/// </summary>
		public bool TryUpdateValue(int newIndex)
		{
			if (newIndex < 0 || newIndex >= Values.Length)
				return false;

			int newValue = Values[newIndex];

			if (!IsValid(newValue))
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
			// Steps right until a move is refused or the top is reached; with CycleRight set a
			// step from the top would wrap to the bottom.
			for (int current = CurrentValueIndex; current < Values.Length; ++current)
				if (CurrentValueIndex == Values.Length - 1 || !TryUpdateValue(true))
					break;
		}

		// Every registered validator runs, and any one rejecting the value refuses it.
		bool IsValid(long newValue)
		{
			if (newValueValidator != null)
				foreach (NewValueValidatorDelegate validator in newValueValidator.GetInvocationList())
					if (!validator(newValue))
						return false;
			return true;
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

				if (!IsValid(newValue))
					continue;
				
				return step;
			}
			
			return -1;
		}

		int FindFirstPossibleFromTop()
		{
			// The loop runs from the top down to index 0 inclusive.
			for (int step = Values.Length - 1; step >= 0; --step) {
				int newValue = Values[step];
				
				if (!IsValid(newValue))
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
			
			if (!IsValid(newValue))
				return !right ? FindFirstPossibleFromBottom() : FindFirstPossibleFromTop();
			
			return delta;
		}
	}
}
