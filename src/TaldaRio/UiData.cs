using System;
using System.Reflection;
using System.Runtime.Serialization;
using System.Linq;
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio
{
	/// <summary>
	/// Инициализатор виджетов из игрового объекта
	/// Ищет поля виджетов в скрипте, затем найдет в сцебе виджет с тем же именем
	/// и присвоит его полю
	/// </summary>
	class UiData
	{
		public UiData()
		{

		}

		/// <summary>
		/// Fills every public instance field of the derived class by name from the hierarchy under
		/// root. Any other public field type throws, so helper data must not be a public instance
		/// field.
		/// </summary>
		public void InitFrom(GameObject root)
		{
			var fields =
				ClassExt.ThrowIfNull(this)
					.GetType()
					.GetFields(BindingFlags.Public | BindingFlags.Instance)
				;

			foreach (var field in fields)
			{
				var fieldType = field.FieldType;
				// Only exact GameObject fields land here; Component subclasses are looked up as a
				// component on the object of the same name.
				if (fieldType == typeof(GameObject))
				{
					field.SetValue(this, FindGameObject(root, this, field));
				}
				else if (fieldType.IsSubclassOf(typeof(Component)))
				{
					field.SetValue(this, FindComponent(root, this, field));
				}
				else
				{
					throw new SerializationException(
						"Field has type " + fieldType.Name
						+ ", which is neither GameObject nor Component-derived"
					);
				}
			}
		}

		/// <summary>
		/// Ищет компонент в игровом объекте с данным именем
		/// </summary>
		static Component FindComponent(GameObject root, object ui, FieldInfo field)
		{
			var obj = FindGameObject(root, ui, field);
			// A missing object yields a null component, and the error is raised only when the
			// field lacks the Optional attribute.
			var component = obj.NullChain((go) => go.GetComponent(field.FieldType));
			if (component == null && !IsOptional(field))
			{
				throw new NullReferenceException(
					field.FieldType + " component not found in " + root.name + ": " + field.Name
				);
			}

			return component;
		}

		/// <summary>
		/// Ищет игровой объект с данным именем
		/// </summary>
		static GameObject FindGameObject(GameObject root, object ui, FieldInfo field)
		{
			var go = FindTransform(root.transform, ui, field.Name)
				.NullChain((t) => t.gameObject);
			if (go == null && !IsOptional(field)) {
				throw new NullReferenceException(
					"GameObject not found in " + root.name + ": " + field.Name
				);
			}

			return go;
		}

		static Transform FindTransform(Transform root, object ui, string name)
		{
			// first, immediate children
			var result = root.FindChild(name);

			// then, children then recursively
			if (result == null) {
				// Breadth first for one level only: grandchildren are checked before any deeper
				// recursion, so a shallow match wins over a deeper one with the same name.
				result = root.Children()
							.Select((t) => t.FindChild(name))
							.FirstOrDefault((t) => t != null)
						?? root.Children()
						   		.Select((t) => FindTransform(t, ui, name))
							.FirstOrDefault((t) => t != null);
			}
				       
			return result;
		}

		static bool IsOptional(FieldInfo field)
		{
			// Only an attribute declared on the field itself counts, since inheritance is not
			// searched.
			return field.GetCustomAttributes(typeof (Optional), false).Length > 0;
		}
		            
		[AttributeUsage(AttributeTargets.Field)]
		public class Optional : Attribute
		{
		}
	}
}
