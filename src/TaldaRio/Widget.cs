using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio
{
	/// <summary>
	/// Base widget class
	///     Every widget based on tk2dSprite, which have event system support
	/// </summary>
	public class Widget : Node
	{
		/// <summary>
		/// MoveEventInside lets moves reach the widget while the touch stays inside its bounds;
		/// otherwise only moves outside are delivered.
		/// </summary>
		public bool MoveEventInside = false;
		/// <summary>
		/// When false, a widget that accepts a touch begin stops the loop, so widgets later in the
		/// list do not get it.
		/// </summary>
		public bool PropagateTouch = false;
		public bool UseMaxBounds = false;
		/// <summary>
		/// Multiplies the hit bounds. For example, 1.2 makes a widget react slightly outside its
		/// drawn area.
		/// </summary>
		public float ScaleBounds = 1.0f;
		public bool UseColliderIfExists = false;


		public bool IsTouching { get; private set; }
		
		// Use this for initialization
		protected override void OnAwake ()
		{
			base.OnAwake();
		}

		/// <summary>
		/// Check if widget intersects with another widget
		/// </summary>
		/// <returns><c>true</c>, if widget intersects with another widget supplied, <c>false</c> otherwise.</returns>
		/// <param name="other">Other.</param>
		public bool Intersects(Widget other)
		{
			return this.GetBounds().Intersects(other.GetBounds());
		}

		/// <summary>
		/// Determines whether this instance contains other widget entirely.
		/// </summary>
		public bool ContainsOther (Widget other)
		{
			var bounds = this.GetBounds();

			return bounds.ContainsOther2D(other.GetBounds());
		}

		/// <summary>
		/// Checks if the supplied world point is contained by this widget
		/// </summary>
		/// <param name="point">Point.</param>
		[System.Obsolete("Contains(Vector2 point) is deprecated, please use ContainsPoint(Vector2 point) instead.")]
		public bool Contains (Vector2 point)
		{
			var bounds = this.GetMaxBounds(null);

			return bounds.Contains2D(point);
		}

		public bool IsNear(Widget other, float threshold)
		{
			// Compares squared lengths to avoid a square root, so the threshold is squared. A
			// threshold of 3 accepts a squared distance below 9.
			return (other.transform.position - transform.position).sqrMagnitude < threshold * threshold;
		}

		/// <summary>
		/// Вычисляет расстояние квадрата расстояния до точки
		/// </summary>
		/// <returns>квадрат растояния до точки</returns>
		/// <param name="point">точка</param>
		public float SqrtDistTo(Vector2 point)
		{
			// Despite the name, this returns the squared distance in the XY plane, not a square
			// root.
			return (point - (Vector2) transform.position).sqrMagnitude;
		}

		/// <summary>
		/// Вычисляет расстояние квадрата расстояния до другого виджета
		/// </summary>
		/// <returns>Растояние квадрата расстояния другого виджета</returns>
		/// <param name="other">Другой виджет</param>
		public float SqrtDistTo(Widget other)
		{
			// Z is dropped by the cast, so widgets at different depths compare by their 2D offset
			// only.
			return ((Vector2)(other.transform.position - transform.position)).sqrMagnitude;
		}

		/// <summary>
		/// Event handler which is called when the finger or mouse begins touching screen
		/// inside this widget
		/// </summary>
		/// <param name="point">Widget point</param>
		public virtual void OnTouchBegan (Vector2 point)
		{
			IsTouching = true;
		}

		/// <summary>
		/// Event handler which is called when the finger or cursor moves while touching
		/// the screen
		/// </summary>
		/// <param name="point">Widget point</param>
		public virtual void OnTouchMoved (Vector2 point)
		{
			
		}

		/// <summary>
		/// Event handler which is called when the finger or cursor is released from the screen.
		/// </summary>
		/// <param name="point">Point.</param>
		public virtual void OnTouchEnded (Vector2 point)
		{
			IsTouching = false;
		}

		protected virtual bool CheckContainsPoint(Vector2 point)
		{
			if (!this.IsVisible()) {
				// invisible widget doesn't accept input
				return false;
			}

			// The collider is used only when both the flag is set and a 2D collider exists;
			// otherwise the bounds box is used.
			if (UseColliderIfExists && collider2D != null)
			{
				return collider2D.OverlapPoint(point);
			} else
			{
				var bounds = UseMaxBounds ?
					this.GetScaledMaxBounds(ScaleBounds) : this.GetScaledBounds(ScaleBounds);
				return bounds.Contains2D(point);
			}
		}

		/// <summary>
		/// Определяет, находится ли точка внутри бокса виджета.
		/// Внимание: если нужно определить, надо ли передавать ввод с другого виджета на этот
		/// или по части ввода, то используй другие методы, так как это может работать по другому!
		/// (к примеру, собирещение Ccontains в существующих играх)
		/// </summary>
		/// <returns><c>true</c>, if point is inside this widget bounds, <c>false</c> otherwise.</returns>
		/// <param name="point">точка, в которой производится проверка</param>
		public virtual bool ContainsPoint(Vector2 point)
		{
			return CheckContainsPoint(point);
		}

		/// <summary>
		/// Определяет, нужно ли передавать evtnt ввода другим объектам
		/// ShouldPropagateTouch shoul be true by default
		/// if this is an mpty container w/o real layout, it must be false
		/// only real full widgets have real implementation
		/// </summary>
		/// <returns><c>true</c>, if should propagate touch was shoulded, <c>false</c> otherwise.</returns>
		public virtual bool ShouldPropagateTouch ()
		{
			return PropagateTouch;
		}

		/// <summary>
		/// Определяет, разрешен ли ввод для данного виджета.
		/// Для виджета он определяется как разрешен ли ввод для родительского контейнера,
		/// поэтому возможно, что ввод для виджета может быть не заблокированным, пока для
		/// родительского окна не будет вызван EnableInput(false).
		/// </summary>
		/// <returns></returns>
		public virtual bool CheckInputs()
		{
			// Input is allowed when any container up the parent chain accepts it. With no parent
			// container, the widget never accepts input.
			var parentContainers = GetComponentsInParent<WidgetContainer>();
			foreach (var container in parentContainers)
			{
				if (container.CheckInputs())
				{
					return true;
				}
			}

			return false;
		}
	}
}
