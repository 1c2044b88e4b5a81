using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TaldaRio
{
	public class WidgetContainer : Node
	{
		/// <summary>
		/// если этот флаг true, то этот контейнер всегда будет наверху, поверх
		/// обычных контейнеров
		/// </summary>
		public bool AlwaysOnTop = false;
		public bool EatInput = true;
		private bool inputBlocked;

		private class ContainerSorter : IComparer<WidgetContainer>
		{
			public int Compare(WidgetContainer a, WidgetContainer b)
			{
				if (a == null || b == null)
				{
					// Nulls sort first. Two nulls return -1 both ways, so the order between them
					// is not consistent.
					return a == null ? -1 : 1;
				}

				if (a.AlwaysOnTop == b.AlwaysOnTop)
				{
					// Equal orders return 0, so sorting keeps no particular order between them.
					return a.GetContainerSortingOrder().CompareTo(b.GetContainerSortingOrder());
				}
				else
				{
					// AlwaysOnTop containers sort after the others, which places them at the top
					// of the stack checked from the end.
					return a.AlwaysOnTop && !b.AlwaysOnTop ? 1 : -1;
				}
			}
		}

		private static ContainerSorter containerSorter = new ContainerSorter();

		/// <summary>
		/// Получить sortingOrder текущего контейнера, на самом деле метод необходимо
		/// перегрузить в потомках для своей реализации, базовый метод всегда возвращает 0.
		/// </summary>
		/// <returns></returns>
		public virtual int GetContainerSortingOrder()
		{
			return 0;
		}

		/// <summary>
		/// Выполнить сортировку всех открытых контейнеров (в основном нужно для определения
		/// того, кто вызывается первым - чтобы заблокировать ввод для всех ниже)
		/// </summary>
		public static void SortContainers()
		{
			openWidgetContainers.Sort(containerSorter);
		}

		public void EnableInput (bool enable)
		{
			if (enable) {
				// Enabling twice adds the container twice. Remove only drops one entry, so a
				// second disable is needed.
				openWidgetContainers.Add (this);
			} else {
				openWidgetContainers.Remove (this);
			}

			UpdateSortingOrder ();
		}

		public virtual bool CheckInputs ()
		{
			// While the ad prompt blocks input, no container accepts touches.
			if (Application.isPlaying && PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance != null
			    && PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.BlockInputForAd)
			{
				// AD PROMPT
				return false;
			}
			
			if (openWidgetContainers.Count == 0) {
				return false;
			}

			if (Transition.IsTransitioning) {
				return false;
			}

			if (inputBlocked)
			{
				return false;
			}

			WidgetContainer firstContainer = null;
			// Walks from the top of the stack downward. Any EatInput container above this one
			// blocks it, and a container not in the list is blocked if any open container eats
			// input.
			for (int i = openWidgetContainers.Count - 1; i >= 0; i--) {
				firstContainer = openWidgetContainers[i];
				if (this == firstContainer) {
					// we've reached top of the stack
					break;
				}
				else if (firstContainer.EatInput)
				{
					// a widget below on the widget stack consumes input so we shouldnt
					return false;
				}
			}

			return true;
		}

		public virtual bool OnBackButtonPressed()
		{
			return false;
		}

		protected virtual void Update ()
		{
			OnUpdate ();
		}

		#region Input events handling routine

		protected virtual void OnTouchBegan (Vector2 point)
		{
			
		}

		protected virtual void OnTouchEnded (Vector2 point)		
		{
			
		}

		protected virtual void OnTouchMoved (Vector2 point)
		{
			
		}

		///<summary>
		/// Анти-паттерн. Необходимо перегружать метод. Будь умнее. Не используй CheckInputs
		/// </summary>
		protected virtual Widget[] GetInputWidgetList()
		{
			return GetComponentsInChildren<Widget>();
		}

		/// <summary>
		/// Основной виртуальный метод, вызывается на фрейме обновления, производит основной
		/// метод по канализированию событий ввода (нажатия/деактивации тач-поинтов) 
		/// на все виджеты, лежащие в контейнере.
		/// </summary>
		protected virtual void OnUpdate ()
		{
			if (!CheckInputs())
			{
				// if we need to skip event 'handling' because of inputs
				return;
			}

			var widgets = GetInputWidgetList();

			if (Input.touchCount > 0)
			{
				// Only the first touch is handled, so multi-touch is ignored.
				Touch touch = Input.GetTouch(0);
				Vector2 touchPosition = Camera.main.ScreenToWorldPoint(touch.position);

				if (touch.phase == TouchPhase.Began)
				{
					//Now just give the event to the nearest widget
					if (widgets != null && widgets.Length > 0)
					{
						for (int i = 0; i < widgets.Length; i++)
						{
							Widget b = widgets [i];
							if (b.ContainsPoint(touchPosition))
							{
								b.OnTouchBegan(touchPosition);
								if (!b.ShouldPropagateTouch())
								{
									break;
								}
							}
						}
					}

					// The container's own handler runs even when no widget took the touch.
					OnTouchBegan(touchPosition);
				}
				else if (touch.phase == TouchPhase.Moved)
				{
					//Now just give the event to the nearest widget
					if (widgets != null && widgets.Length > 0)
					{
						for (int i = 0; i < widgets.Length; i++)
						{
							Widget b = widgets [i];
							if (b.IsTouching)
							{
								// A widget keeps getting moves after a begin even when the finger
								// leaves its bounds.
								if (b.MoveEventInside || !b.ContainsPoint(touchPosition))
								{
									b.OnTouchMoved(touchPosition);
								}
							}
						}
					}

					OnTouchMoved(touchPosition);
				}
				else if (touch.phase == TouchPhase.Ended)
				{
					//Now just give the event to the nearest widget					
					if (widgets != null && widgets.Length > 0)
					{
						for (int i = 0; i < widgets.Length;i++ )
						{
							Widget b = widgets [i];
							// The end event goes to widgets containing the release point and to
							// widgets still being touched.
							if (b.ContainsPoint(touchPosition) || b.IsTouching)
							{
								b.OnTouchEnded(touchPosition);
							}
						}
					}

					OnTouchEnded(touchPosition);
				}
			}
		}

		#endregion

		#region Blocking input routine

		public void BlockInput()
		{
			BlockInput(1f);
		}

		public void BlockInput(float blockTime)
		{
			inputBlocked = true;
			// Each call starts its own timer. An earlier, shorter block can clear the flag before
			// a later, longer one expires.
			StartCoroutine(BlockInputCoroutine(blockTime));
		}

		private IEnumerator BlockInputCoroutine(float blockTime)
		{
			yield return new WaitForSeconds(blockTime);
			inputBlocked = false;
		}

		#endregion
	}
}
