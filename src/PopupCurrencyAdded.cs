/*
 * Plays a particle burst for one currency type, then drags the live particles toward that
 * currency's on-screen target before the popup closes. OnAwake finds the three particle systems
 * and hides them, and records target positions from the coins and credits buttons and the
 * total-points label. Init picks one system, shows it and schedules Close for after its duration.
 * Each frame OnUpdate advances a timer; once it passes 40% of the coin system's duration,
 * MoveParticles rewrites particle positions toward the chosen target.
 */
using UnityEngine;
using TaldaRio;

public class PopupCurrencyAdded : Popup
{	
	protected ParticleSystem coinsParticles;
	protected ParticleSystem creditsParticles;
	protected ParticleSystem expParticles;

	/// <summary>
	/// Speed in units per second passed to MoveTowards; at 60 frames per second each particle
	/// advances 10 units per frame.
	/// </summary>
	protected float particlesSpeed = 600f;

	protected Vector3 buttonCoinsPos = Vector3.zero;
	protected Vector3 buttonCreditsPos = Vector3.zero;
	protected Vector3 expBarPos = Vector3.zero;

	protected float timer;
	protected float particleLoopDuration;
	protected CurrencyType currencyToShow;

	public PopupCurrencyAdded () : base ()
	{
	
	}
	
	protected override void OnAwake ()
	{
		base.OnAwake ();

		GameObject coins = GetChildGameObject("CoinsParticles");
		if(coins) {
			coinsParticles = coins.GetComponent<ParticleSystem>();
			coinsParticles.gameObject.SetActive(false);
		}
		
		GameObject credits = GetChildGameObject("CreditsParticles");
		if(credits) {
			creditsParticles = credits.GetComponent<ParticleSystem>();
			creditsParticles.gameObject.SetActive(false);
		}
		
		GameObject exp = GetChildGameObject("ExpParticles");
		if(exp) {
			expParticles = exp.GetComponent<ParticleSystem>();
			expParticles.gameObject.SetActive(false);
		}

		// The movement threshold in OnUpdate uses the coin system's duration whichever currency is
		// shown.
		particleLoopDuration = coinsParticles.duration;

		Button button;
		Vector3 pos;
		
		button = GetButton("ButtonCoins");
		if(button) {
			pos = button.transform.position;
			// Targets store the button position with y negated, so a button at y = 2.5 gives a
			// target at y = -2.5.
			pos.y = pos.y * -1;
			buttonCoinsPos = pos;
		}
		
		button = GetButton("ButtonCredits");
		if(button) {
			pos = button.transform.position;
			pos.y = pos.y * -1;
			buttonCreditsPos = pos;
		}

		tk2dTextMesh label = GetLabel("LabelTotalPoints");
		if(label) {
			Vector3 pos2 = label.transform.position; 
			pos2.y = pos2.y * -1;
			expBarPos = pos2;
		}
	}
	
	protected override void AddDim ()
	{
	}
	
	public override void IntroTween ()
	{
	}

	public virtual void Init(CurrencyType currency, int amount = 0)
	{
		currencyToShow = currency;
		switch (currencyToShow) {
			case CurrencyType.Coins:
				// Close runs once the chosen system's duration has elapsed; only the credits case
				// emits an explicit count, taken from amount, while the others only activate their
				// object.
				Invoke("Close", coinsParticles.duration);
				coinsParticles.gameObject.SetActive(true);
			break;
			case CurrencyType.Credits:
				Invoke("Close", creditsParticles.duration);
				creditsParticles.gameObject.SetActive(true);
				creditsParticles.Emit(amount);
			break;
			case CurrencyType.Exp:
				Invoke("Close", expParticles.duration);
				expParticles.gameObject.SetActive (true);
			break;
		}
	}
	
	protected override void OnUpdate ()
	{
		base.OnUpdate ();

		timer += Time.deltaTime;

		// With a 2 s coin duration, particles start moving once timer exceeds 0.8 s.
		if(timer > particleLoopDuration * 0.4f)
		{
			switch (currencyToShow) {
			case CurrencyType.Coins:
				MoveParticles(coinsParticles);
				break;
			case CurrencyType.Credits:
				MoveParticles(creditsParticles);
				break;
			case CurrencyType.Exp:
				MoveParticles(expParticles);
				break;
			}
		}
	}

	protected virtual void MoveParticles(ParticleSystem particles)
	{
		// Copies the live particles into a buffer sized to the current count, moves each toward
		// the target by at most speed × deltaTime without overshooting, then writes them back.
		ParticleSystem.Particle[] m_Particles = new ParticleSystem.Particle[particles.particleCount];
		particles.GetParticles(m_Particles);

		for (int i = 0; i < m_Particles.Length; i++) 
		{
			switch (currencyToShow) {
				case CurrencyType.Coins:
					m_Particles[i].position = Vector3.MoveTowards(m_Particles[i].position, buttonCoinsPos, particlesSpeed * Time.deltaTime);
				break;				
				case CurrencyType.Credits:
					m_Particles[i].position = Vector3.MoveTowards(m_Particles[i].position, buttonCreditsPos, particlesSpeed * Time.deltaTime);
				break;
				case CurrencyType.Exp:
					m_Particles[i].position = Vector3.MoveTowards(m_Particles[i].position, expBarPos, particlesSpeed * Time.deltaTime);
				break;		
			}
		}
		
		particles.SetParticles(m_Particles, particles.particleCount);
	}
}
