/*
 * A left/right option picker that holds a list of items, shows the selected item's label, and
 * reports selection changes and submits through delegates. The child buttons found on awake drive
 * Select. Every list change or selection then goes through UpdateOptionButton, which brings an
 * out-of-range index back into the list, refreshes the label and sets the arrow buttons. With
 * Cycle off, each arrow is enabled only when a neighbouring item exists in its direction.
 */
using TaldaRio.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;

namespace TaldaRio
{
	public class OptionButton : Widget
	{
		public interface IOptionItem
		{
			object GetValue();

			string GetLabel();
		}

		public delegate void OnItemChangedDelegate(int index, IOptionItem item);

		public delegate void OnSubmitDelegate(int index, IOptionItem item);

		/// <summary>
		/// Raised only by Select, and only when the index actually changes. It receives the index
		/// and the item, or null if nothing is selected.
		/// </summary>
		public OnItemChangedDelegate OnChanged;

		public OnSubmitDelegate OnSubmit;

		public bool Cycle = true;

		public bool EnableOnAwake = true;

		private List<IOptionItem> options = new List<IOptionItem>();

		/// <summary>
		/// A negative value means no initial selection; OnAwake then only refreshes the display.
		/// </summary>
		public int DefaultIndex = -1;

		public bool IsEnabled
		{
			get;
			private set;
		}

		public Button ButtonSubmit
		{
			get;
			private set;
		}

		public Button ButtonLeft
		{
			get;
			private set;
		}

		public Button ButtonRight
		{
			get;
			private set;
		}

		public tk2dTextMesh LabelValue
		{
			get;
			private set;
		}

		public int SelectedIndex
		{
			get;
			private set;
		}

		/// <summary>
		/// Null whenever SelectedIndex is outside the list, including -1 and an empty list.
		/// </summary>
		public IOptionItem SlelectedItem
		{
			get
			{
				if (SelectedIndex >= 0 && SelectedIndex < options.Count)
				{
					return options[SelectedIndex];
				}
				return null;
			}
		}

		protected override void OnAwake()
		{
			base.OnAwake();
			// Each touch handler forwards to a private click method, and that method checks
			// IsEnabled before acting.
			ButtonLeft = GetChildButton("ButtonLeft").NullChain((Button b) =>
			{
				b.OnTouched = delegate
				{
					OnLeftButtonClicked();
				};
				return b;
			});
			ButtonRight = GetChildButton("ButtonRight").NullChain((Button b) =>
			{
				b.OnTouched = delegate
				{
					OnRightButtonClicked();
				};
				return b;
			});
			ButtonSubmit = GetChildButton("ButtonSubmit").NullChain((Button b) =>
			{
				b.OnTouched = delegate
				{
					OnSumitButtonClicked();
				};
				return b;
			});
			LabelValue = GetChildLabel("LabelValue");
			Enable(EnableOnAwake);
			// SelectedIndex already equals DefaultIndex after this assignment, so the following
			// Select call sees no change: it neither refreshes the display nor raises OnChanged.
			SelectedIndex = DefaultIndex;
			if (DefaultIndex >= 0)
			{
				Select(DefaultIndex);
			}
			else
			{
				UpdateOptionButton();
			}
		}

		public virtual void Enable(bool enable)
		{
			IsEnabled = enable;
			if (ButtonLeft != null)
			{
				ButtonLeft.Enable(IsEnabled);
			}
			if (ButtonRight != null)
			{
				ButtonRight.Enable(IsEnabled);
			}
			if (ButtonSubmit != null)
			{
				ButtonSubmit.Enable(IsEnabled);
			}
		}

		public void Add(IOptionItem value, bool select)
		{
			options.Add(value);
			if (select)
			{
				Select(options.Count - 1);
			}
			else
			{
				UpdateOptionButton();
			}
		}

		public void AddRange(IEnumerable<IOptionItem> values)
		{
			options.AddRange(values);
			// Adds items without changing the selection or raising OnChanged.
			UpdateOptionButton();
		}

		public void Clear()
		{
			options.Clear();
			// Does not call UpdateOptionButton, so the label and arrow buttons keep their last
			// state.
			SelectedIndex = -1;
		}

		public bool Contains(IOptionItem value)
		{
			return options.Contains(value);
		}

		public int IndexOf(IOptionItem value)
		{
			return options.IndexOf(value);
		}

		/// <summary>
		/// Without select, the index stays the same while the items shift. Inserting at or before
		/// the selected position therefore puts a different item under the selection.
		/// </summary>
		public void Insert(int index, IOptionItem value, bool select)
		{
			options.Insert(index, value);
			if (select)
			{
				Select(index);
			}
			else
			{
				UpdateOptionButton();
			}
		}

		public bool Remove(IOptionItem value)
		{
			bool flag = options.Remove(value);
			if (flag)
			{
				UpdateOptionButton();
			}
			return flag;
		}

		public bool RemoveAt(int index)
		{
			if (index >= 0 && index < options.Count)
			{
				options.RemoveAt(index);
				UpdateOptionButton();
				return true;
			}
			return false;
		}

		public void CopyTo(Array array, int index)
		{
			((ICollection)options).CopyTo(array, index);
		}

		public IEnumerator GetEnumerator()
		{
			return options.GetEnumerator();
		}

		private void OnLeftButtonClicked()
		{
			if (IsEnabled)
			{
				// Moving past either end is handled by UpdateOptionButton. For example, with 4
				// items, -1 or 4 falls outside 0..3 and is mapped through Utils.Mod.
				Select(SelectedIndex - 1);
			}
		}

		private void OnRightButtonClicked()
		{
			if (IsEnabled)
			{
				Select(SelectedIndex + 1);
			}
		}

		private void OnSumitButtonClicked()
		{
			if (IsEnabled && ButtonSubmit != null && OnSubmit != null)
			{
				// Passes the current index and item, which may be -1 and null.
				OnSubmit(SelectedIndex, SlelectedItem);
			}
		}

		public void Select(int index)
		{
			// OnChanged receives the index as it stands after UpdateOptionButton, which may have
			// remapped it.
			if (index != SelectedIndex)
			{
				SelectedIndex = index;
				UpdateOptionButton();
				if (OnChanged != null)
				{
					OnChanged(SelectedIndex, SlelectedItem);
				}
			}
		}

		private void UpdateOptionButton()
		{
			// Keeps the index when the list is empty or the index is in range; otherwise it maps
			// the index with Utils.Mod over the count. With an empty list, -1 or a stale index is
			// left as it is.
			SelectedIndex = ((options.Count == 0 || (SelectedIndex >= 0 && SelectedIndex < options.Count)) ? SelectedIndex : Utils.Mod(SelectedIndex, options.Count));
			UpdateOption();
			UpdateNavigationButtons();
		}

		private void UpdateOption()
		{
			// When nothing is selected, the label keeps its previous text.
			if (LabelValue != null && SlelectedItem != null)
			{
				LabelValue.text = SlelectedItem.GetLabel();
			}
		}

		private void UpdateNavigationButtons()
		{
			if (!Cycle)
			{
				// Left needs an item before the selection and right needs one after it. For
				// example, with 3 items and index 2, left is on and right is off.
				ButtonLeft.Enable(SelectedIndex > 0);
				ButtonRight.Enable(SelectedIndex >= 0 && SelectedIndex < options.Count - 1);
			}
			else
			{
				ButtonLeft.Enable(true);
				ButtonRight.Enable(true);
			}
		}
	}
}
