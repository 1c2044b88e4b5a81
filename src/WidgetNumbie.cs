/**
 * WidgetNumbie
 */

using TaldaRio;
using TaldaRio.Extensions;
using System;
using System.Collections;
using UnityEngine;

public class WidgetNumbie : TaldaRio.Button
{
	
	private NumbiesGameClient numbiesGameClient;
	
	public Square Square { get; private set; }
	
	private Animator animationNumbie;
	
	/// <summary>
	/// Grid coordinates sent to the server when this numbie is touched.
	/// </summary>
	private int x;
	
	private int y;
	
	private bool isKing;
	
	private bool numbiePressed;
	
	private ParticleSystem sleep;
	
	private ParticleSystem explosion;
	
	private bool showSleep;
	
	private bool isEnabled;
	
	/// <summary>
	/// Difficulty code used to choose sound names in PlaySounds; "M1" until Init sets it.
	/// </summary>
	private string mode = "M1";

	protected override void OnAwake()
	{
		base.OnAwake();
		
		numbiesGameClient = gameClient as NumbiesGameClient;
		
		animationNumbie = GetComponent<Animator>();
		animationNumbie.SetBool("Play", false);
		// Integer Range excludes its upper bound, so the animation speed is 1, 2 or 3.
		animationNumbie.SetInteger("Speed", UnityEngine.Random.Range(1, 4));
		//Pausar
		animationNumbie.SetBool("Pressed", false);
		//Explosionar
		animationNumbie.SetBool("Selected", false);
		
		sleep = GetChildWidget<ParticleSystem>("Sleep").particleSystem;
		explosion = GetChildWidget<ParticleSystem>("Explosion").particleSystem;
		
		CurrentSprite = GetChildSprite("Body").gameObject.GetComponent<tk2dSprite>();
		// Both sprite names are the same, so the base button's disabled state does not swap the
		// body sprite.
		spriteDisabled = spriteNormal = CurrentSprite.CurrentSprite.name;
		
		numbiePressed = false;
		
		OnTouched = (_) => {
			TouchedNumbie();
		};
	}
	
	public virtual void Init(Square square, int x, int y, int z, bool isKing, string mode)
	{
		//Si se sacan muchos sleep a la vez se ralentiza el juego
		showSleep = UnityEngine.Random.Range (0, 100) < 15;
		if (!showSleep)
			StopSleep ();
		
		Square = square;
		this.x = x;
		this.y = y;
		this.isKing = isKing;
		this.mode = mode;
		
		GetChildLabel("NumbieValue").text = square.n.ToString();
		GetChildLabel("NumbieValueSleep").text = square.n.ToString();
		
		if (!isKing) {
			tk2dSprite crown = GetChildSprite ("Crown");
			if (crown != null)
				crown.gameObject.SetActive (false);
		}
		
		// A square of type 3 has no visible numbie; its widget is switched off right away.
		if (square.t == 3) {
			gameObject.SetActive(false);
		}
	}

	public override bool ContainsPoint(Vector2 point)
	{
		// Max bounds are used only when the object is active and UseMaxBounds is set; otherwise
		// the plain bounds are tested.
		return (gameObject.activeSelf && UseMaxBounds) ? TaldaRio.Extensions.MiscExt.Contains2D (this.GetMaxBounds (), point) : TaldaRio.Extensions.MiscExt.Contains2D (this.GetBounds (), point);
	}
	
	#region Touch and release behaviour
	protected override void ScaleUp()
	{
		// Touch feedback happens only while enabled, that is, only on the local player's turn.
		if (isEnabled) {
			animationNumbie.SetBool ("Pressed", true); //Pause animation
			
			PersistentSingleton<AudioManager, ShowInHierarchy>.GetInstance().PlaySound("Numbies/Audio/Sounds/press");
		}
	}
	
	protected override void ScaleDown()
	{
		//Do not wait for end of animation
		StartCoroutine (WaitToScaleDown (1.0f));
	}
	
	IEnumerator WaitToScaleDown(float delay)
	{
		yield return new WaitForSeconds (delay);
		animationNumbie.SetBool ("Pressed", false); //Remove pause animation
	}
	
	private void TouchedNumbie()
	{
		numbiesGameClient.SendNumbiesSelect(x, y);
	}
	#endregion
	
	#region Press d numbie
	
	//Wait and stop play animation
	public IEnumerator NumbiePressed(bool anim, Vector2 playerPosition)
	{
		// The flag makes this run once per numbie; later calls do nothing. Without anim the numbie
		// is simply hidden. With anim the sequence is about 0.3 + 0.4 + 1.6 seconds before it is
		// hidden.
		if (!numbiePressed) {
			
			numbiePressed = true;
			if (anim) {
				animationNumbie.SetBool ("Play", true); //Play animation on the game start
				animationNumbie.SetBool ("Pressed", true); //Pause animation
				
				StartCoroutine (PlaySounds (false));
				
				yield return new WaitForSeconds (0.3f);
				
				explosion.Play ();
				
				animationNumbie.SetBool ("Selected", true); //Explosion animation
				StartCoroutine (PlaySounds (true));
				//Do not wait for end of animation
				yield return new WaitForSeconds (0.4f);
				yield return StartCoroutine (ShowPoints (playerPosition));
			}
			
			gameObject.SetActive (false);
		}
	}
	
	public IEnumerator PlaySounds(bool explosion)
	{
		string prefix = string.Empty;
		string soundPressSufix = "Press";
		string soundExplosion1Sufix = string.Empty;
		string soundExplosion2Sufix = string.Empty;
		
		// The sound path is "Numbies/Audio/Sounds/" plus a prefix and a suffix. For example, a
		// non-king positive numbie in mode "M3" might play "hardOver3" and then "hardBoom1". Boxes
		// (t == 2) are checked before the value, so a box with a negative n still uses box sounds.
		if (Square.t == 2) {
			// Box sounds
			prefix = "box";
			soundExplosion1Sufix = "Over";
			soundExplosion2Sufix = "Boom";
		} else {
			// Numbie, Bad numbie and King sounds
			if (Square.n < 0) {
				prefix = "bad";
				soundExplosion1Sufix = "Over" + UnityEngine.Random.Range (0, 6);
				soundExplosion2Sufix = "Boom";
			} else {
				//El modo para indicar si es clásico o en 5 segundos o de todas las variedas
				if (mode == "M1") {
					prefix = "easy";
					soundExplosion1Sufix = "Over" + UnityEngine.Random.Range (0, 6);
					soundExplosion2Sufix = "Boom";
				} else if (mode == "M2") {
					prefix = "normal";
					soundExplosion1Sufix = "Over" + UnityEngine.Random.Range (0, 5);
					soundExplosion2Sufix = "Boom";
				} else if (mode == "M3") {
					prefix = "hard";
					soundExplosion1Sufix = "Over" + UnityEngine.Random.Range (0, 6);
					soundExplosion2Sufix = "Boom" + UnityEngine.Random.Range (0, 2);
				} else {
					prefix = "expert";
					soundExplosion1Sufix = "Over" + UnityEngine.Random.Range (0, 6);
					soundExplosion2Sufix = "Boom" + UnityEngine.Random.Range (0, 2);
				}
				
				// A king keeps its mode prefix but replaces the random first explosion sound with
				// "King".
				if (isKing) {
					soundExplosion1Sufix = "King";
				}
			}
		}
		
		if (explosion) {
			PersistentSingleton<AudioManager, ShowInHierarchy>.GetInstance ().PlaySound ("Numbies/Audio/Sounds/" + prefix + soundExplosion1Sufix);
			PersistentSingleton<AudioManager, ShowInHierarchy>.GetInstance ().PlaySound ("Numbies/Audio/Sounds/" + prefix + soundExplosion2Sufix);
		} else {
			PersistentSingleton<AudioManager, ShowInHierarchy>.GetInstance ().PlaySound ("Numbies/Audio/Sounds/" + prefix + soundPressSufix);
		}
		
		yield return null;
	}
	#endregion
	
	public void Enable(bool enable, bool isMyTurn)
	{
		// The base button is always enabled. isEnabled is true only when enable is true and it is
		// the local player's turn.
		base.Enable (true);
		isEnabled = (enable) ? isMyTurn : false;
		
		if (gameObject.activeSelf) {
			//Pause animation when disabled
			animationNumbie.SetBool ("Play", enable);
			// Sleep particles are stopped one second later when disabling, or when this numbie was
			// not chosen to sleep.
			if (!enable || !showSleep) {
				//espera 1 segundo para que de tiempo a la explosion
				Invoke("StopSleep", 1.0f);
			}
		}
	}
	
	private void StopSleep()
	{
		sleep.Stop ();
	}
	
	#region Size and Z
	public Vector3 GetSize()
	{
		// Size of the body mesh in its own local units, taken from the shared mesh rather than the
		// rendered bounds.
		return GetChildSprite ("Body").GetComponent<MeshFilter>().sharedMesh.bounds.size;
	}
	
	public void UpdateZBase(int defaultZ)
	{
		this.defaultZ = defaultZ;
		
		Renderer[] renderers = this.GetComponentsInChildren<Renderer>(true);
		foreach (Renderer r in renderers) {
			// Only orders below defaultZ - 5 are shifted. For example, with defaultZ 100, an order
			// of 3 becomes 103 and an order of 96 is left alone. The particle orders below are
			// added unconditionally, so repeated calls keep raising them.
			if ( r.sortingOrder < defaultZ - 5) r.sortingOrder += defaultZ;
		}
		
		if (sleep != null) sleep.GetComponent<ChangeParticleSortingLayer>().OrderInLayer += defaultZ;
		if (explosion != null) explosion.GetComponent<ChangeParticleSortingLayer>().OrderInLayer += defaultZ;
	}
	#endregion
	
	private IEnumerator ShowPoints(Vector2 playerPosition)
	{
		OpenPopup<PopupNumbiesPoints>(
			"Numbies/Prefabs/Popups",
				p => {
				// The popup shows the square's value near the scoring player. The 1.6 s wait keeps
				// the numbie visible until NumbiePressed hides it.
				p.Init(Square.n, 1.4f, playerPosition);
			});

		yield return new WaitForSeconds(1.6f);
	}
}
