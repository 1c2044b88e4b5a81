/*
 * Draws one board cell as a stack of numbies, one per depth layer, created by WidgetGameBoard
 * through Init and then AddNumbie. PressNumbie presses the first still-active numbie, showing a
 * hand popup first for an animated rival move. If the stack is deeper than one, it then hides the
 * tile's upper sprite. EnableTile tints the tile and enables or disables its numbies.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TaldaRio;
using TaldaRio.Extensions;

public class WidgetBoardTile : WidgetContainer
{
	/// <summary>
	/// AddNumbie picks Box when t is 2, else Oil when n is negative, else a prefab by mode, with
	/// any other mode getting Fire.
	/// </summary>
	public GameObject NumbieOil;
	public GameObject NumbieWater;
	public GameObject NumbieAir;
	public GameObject NumbieGround;
	public GameObject NumbieFire;
	public GameObject NumbieBox;

	private tk2dSprite spriteHole;
	private tk2dSpriteAnimator spriteHoleAnimation;
	private tk2dSprite spriteSuperior;

	private List<WidgetNumbie> numbies;

	protected override void OnAwake() {
		base.OnAwake();

		spriteHole = GetChildSprite("SpriteHole");
		spriteHoleAnimation = GetChildWidget<tk2dSpriteAnimator>("SpriteHoleAnimation");
		spriteSuperior = GetChildSprite("SpriteSuperior");
	}

	public void Init(int deep) {
		// Must run before AddNumbie, which appends here.
		numbies = new List<WidgetNumbie>(deep);
	}

	public void AddNumbie(Square square, string mode, bool isKing, Vector3 position, int x, int y, int z) {
		// Every layer moves the whole tile, so the last position given wins.
		transform.localPosition = position;

		GameObject numbieObject = null;
		if(square.t == 2) {
			numbieObject = InstantiateObject(NumbieBox, transform);
		} else if(square.n < 0) {
			numbieObject = InstantiateObject(NumbieOil, transform);
		} else if(mode == "M1") {
			numbieObject = InstantiateObject(NumbieWater, transform);
		} else if(mode == "M2") {
			numbieObject = InstantiateObject(NumbieAir, transform);
		} else if(mode == "M3") {
			numbieObject = InstantiateObject(NumbieGround, transform);
		} else {
			numbieObject = InstantiateObject(NumbieFire, transform);
		}

		// Upper layers are smaller and higher: scale 0.6 at 0.32 tile heights down, against 0.9 at
		// 0.5 for depth 0.
		var scale = z != 0 ? .6f : .9f;
		numbieObject.transform.localScale = new Vector2(scale, scale);

		WidgetNumbie numbie = numbieObject.GetComponent<WidgetNumbie>();
		numbieObject.transform.localPosition = new Vector2(0, -GetHeight() * (z != 0 ? .32f : .5f));
		numbie.Init(square, x, y, z, isKing, mode); 
		numbies.Add(numbie);

        if (z == 0) numbie.UpdateZBase(50);
	}

	public IEnumerator PressNumbie(bool anim, Vector2 playerPosition, bool isRival) {
		// Numbies are in the order added, so the lowest remaining layer is pressed, and only one.
		for(var i = 0; i < numbies.Count; i++) {
			WidgetNumbie numbie = numbies[i];

            if(numbie != null && numbie.gameObject.activeSelf) {
				yield return StartCoroutine(ExplodeNumbie(numbie, anim, playerPosition, isRival));
				break;
			}
		}
		yield return null;
	}

	private IEnumerator ExplodeNumbie(WidgetNumbie numbie, bool anim, Vector2 playerPosition, bool isRival) {
		// Waits the popup's 2.1 seconds before the numbie reacts.
		if(anim != false) {
			if(isRival != false) {
				float time = 2.1f;
				OpenPopup<PopupNumbiesHand>("Numbies/Prefabs/Popups", playerPosition, (popupNumbiesHand) => {
					Vector3 posNumbie = numbie.transform.position;
					posNumbie.y += numbie.GetMaxBounds().size.y / 2;
					popupNumbiesHand.Init(posNumbie, time);
				});
				yield return new WaitForSeconds(time);
			}
		}

        yield return StartCoroutine(numbie.NumbiePressed(anim, playerPosition));
		yield return StartCoroutine(BreakTile(anim));
	}

	private IEnumerator BreakTile(bool anim) {
		// A single-layer tile never breaks, and a broken one skips this on later calls; without
		// animation the hole animation object is just hidden.
		if(numbies.Count > 1) {
            if (spriteSuperior.gameObject.activeSelf != false) {
				spriteSuperior.gameObject.SetActive(false);
				if(anim != false) {
					spriteHoleAnimation.Play();
					AudioManager.GetInstance().PlaySound("Numbies/Audio/Sounds/crash", 0.2f, true);
					yield return new WaitForSeconds(1f);
				} else {
					spriteHoleAnimation.gameObject.SetActive(false);
				}
			}
		}
	}

	public void ResetNumbies() {
		if(numbies != null && numbies.Count > 0) {
			foreach(WidgetNumbie item in numbies) {
				// Only the numbie objects go; the list keeps its entries.
				Destroy(item.gameObject);
			}
		}
	}

	private void UpdateEnabledNumbies(bool enable, bool isMyTurn) {
		if(numbies != null && numbies.Count > 0) {
			for(int i = 0; i < numbies.Count; i++) {
				if(numbies[i] != null) {
					numbies[i].Enable(enable, isMyTurn);
				}
			}
		}
	}

	private void UpdateEnabledTile(bool enable, bool isMyTurn) {
		UpdateEnabledNumbies(enable, isMyTurn);
		// Disabled tiles are tinted 0.65 grey, enabled ones white.
		spriteHole.color = spriteSuperior.color = !enable ? new Color(.65f,.65f,.65f) : Color.white;
	}

	private float GetHeight() {
		return spriteSuperior.GetBounds().size.y;
	}

	public Bounds GetBounds() {
		return spriteSuperior.GetBounds();
	}

	public void EnableTile(bool enable, bool isMyTurn) {
		NodeActionInvoke nodeActionInvoke = new NodeActionInvoke(() => {
			UpdateEnabledTile(enable, isMyTurn);
		});

		RunAction(nodeActionInvoke);
	}
}
