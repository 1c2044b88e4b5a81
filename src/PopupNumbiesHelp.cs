/*
 * Shows the help card for one world, with its text, art and background colour chosen by an integer
 * world code. Init wires the close button, caches the child widgets and then fills them in a
 * single switch.
 */
using UnityEngine;
using TaldaRio;

public class PopupNumbiesHelp : Popup
{
	private tk2dSprite worldSprite;
	private tk2dSprite numbieSprite;
	private tk2dTextMesh labelWorld;
	private tk2dTextMesh labelDifficulty;
	private tk2dTextMesh labelTitle;
	private tk2dTextMesh labelDescription;
	private SpriteRenderer backgroundSprite;
	
	public void Init(int worldType)
	{
		GetChildButton("ButtonClose").OnTouched = (_) =>
		{
			Close ();
		};

		worldSprite = GetChildSprite("SpriteWorld");
		numbieSprite = GetChildSprite("NumbieWorld");
		
		labelWorld = GetChildLabel("LabelWorld");
		labelDifficulty = GetChildLabel("LabelWorldDifficulty");
		labelTitle = GetChildLabel("LabelWorldTitle");
		labelDescription = GetChildLabel("LabelWorldDescription");
		
		// The background is a plain Unity SpriteRenderer rather than a tk2d sprite, so it is
		// tinted through its color property.
		backgroundSprite = GetChildGameObject("Background").GetComponent<SpriteRenderer>();
		
		// Only codes 1 to 4 are handled. Any other value leaves the labels, sprites and colour as
		// set in the prefab, though the close button still works.
		switch(worldType)
		{
			case 1: //water
				labelWorld.text = Locales.GetInstance().Get("PopupNumbiesHelp.WaterWorld");
				labelDifficulty.text = Locales.GetInstance().Get("PopupNumbiesHelp.DifficultyWater");
				labelTitle.text = Locales.GetInstance().Get("PopupNumbiesHelp.TitleWater");
				labelDescription.text = Locales.GetInstance().Get("PopupNumbiesHelp.DescriptionWater");
				
				worldSprite.SetSprite("world-water");
				numbieSprite.SetSprite("Num-water");
				backgroundSprite.color = new Color32(64, 176, 234, 255);
				break;
			case 2: //wind
				labelWorld.text = Locales.GetInstance().Get("PopupNumbiesHelp.WindWorld");
				labelDifficulty.text = Locales.GetInstance().Get("PopupNumbiesHelp.DifficultyWind");
				labelTitle.text = Locales.GetInstance().Get("PopupNumbiesHelp.TitleWind");
				labelDescription.text = Locales.GetInstance().Get("PopupNumbiesHelp.DescriptionWind");
				
				worldSprite.SetSprite("World-wind");
				numbieSprite.SetSprite("Num-wind");
				backgroundSprite.color = new Color32(99, 220, 255, 255);
				break;
			case 3: //earth
				labelWorld.text = Locales.GetInstance().Get("PopupNumbiesHelp.EarthWorld");
				labelDifficulty.text = Locales.GetInstance().Get("PopupNumbiesHelp.DifficultyEarth");
				labelTitle.text = Locales.GetInstance().Get("PopupNumbiesHelp.TitleEarth");
				labelDescription.text = Locales.GetInstance().Get("PopupNumbiesHelp.DescriptionEarth");
				
				worldSprite.SetSprite("World-earth");
				numbieSprite.SetSprite("Num-earth");
				backgroundSprite.color = new Color32(171, 207, 90, 255);
				break;
			case 4: //fire
				labelWorld.text = Locales.GetInstance().Get("PopupNumbiesHelp.FireWorld");
				labelDifficulty.text = Locales.GetInstance().Get("PopupNumbiesHelp.DifficultyFire");
				labelTitle.text = Locales.GetInstance().Get("PopupNumbiesHelp.TitleFire");
				labelDescription.text = Locales.GetInstance().Get("PopupNumbiesHelp.DescriptionFire");
				
				worldSprite.SetSprite("World-fire");
				numbieSprite.SetSprite("Num-fire");
				backgroundSprite.color = new Color32(255, 192, 0, 255);
				break;
		}
	}
}
