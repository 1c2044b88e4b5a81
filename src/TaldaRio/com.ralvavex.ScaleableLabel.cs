/*
 * Fits a tk2d text mesh's text into the box its starting text filled. Awake records that text's
 * estimated bounds and the starting scale. Update rescales the mesh from the starting scale each
 * time the text changes.
 */
using UnityEngine;

namespace TaldaRio
{
public class ScaleableLabel : MonoBehaviour
{
	tk2dTextMesh textMesh;
	string oldText;
	Bounds initialBounds;
	
	Vector2 initialScale;
	float initialAspectRatio;
	public bool InitialScaleIsMin = true;
	
	void Awake()
	{
		textMesh = GetComponent<tk2dTextMesh>();
		if (textMesh != null && textMesh.text != null) 
		{
			initialBounds = textMesh.GetEstimatedMeshBoundsForString(textMesh.text);
			initialAspectRatio = initialBounds.size.x / initialBounds.size.y;
			initialScale = textMesh.scale;
		}
	}
	
	void Start()
	{
		// With no mesh or no text at Awake, Update stays off.
		enabled = textMesh != null && textMesh.text != null;
	}
	
	void Update()
	{
		if (textMesh != null && textMesh.text != null && textMesh.text != oldText)
		{
			oldText = textMesh.text;
			textMesh.scale = initialScale;
			Bounds textBounds = textMesh.GetEstimatedMeshBoundsForString(textMesh.text);
			float aspectRatio = textBounds.size.x / textBounds.size.y;
			float newX;
			float newY = 0;
			if (initialAspectRatio < aspectRatio)
			{
				newY = initialBounds.size.y;
				newX = newY * initialAspectRatio;
			}
			else
			{
				newX = initialBounds.size.x;
				newY = newX / initialAspectRatio;
			}
			// Both branches rebuild the starting bounds, so the factor is the smaller of the width
			// and height ratios. A 4×1 box and 8×1 new text give min(0.5, 1) = 0.5; a zero-sized
			// side gives 0.
			var scale = Mathf.Min(textBounds.size.x > 0 ? newX / textBounds.size.x : 0, textBounds.size.y > 0 ? newY / textBounds.size.y : 0);
			Vector3 newScale = new Vector3(scale * initialScale.x, scale * initialScale.y, 1);
			// Caps each axis at the starting scale, so short text does not grow.
			if (InitialScaleIsMin) 
			{
				newScale.x = Mathf.Min(newScale.x, initialScale.x);
				newScale.y = Mathf.Min(newScale.y, initialScale.y);
			}
			textMesh.scale = newScale;
		}
	}
}
}
