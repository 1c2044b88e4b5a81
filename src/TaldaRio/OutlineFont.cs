using UnityEngine;

namespace TaldaRio
{
	/// <summary>
	/// Sits beside a 2D Toolkit label whose text is drawn with an outline; fontColor is the colour
	/// of the letters inside the outline, set together with the label's own colour.
	/// </summary>
	public class OutlineFont : MonoBehaviour
	{
		public Color fontColor = Color.white;
	}
}
