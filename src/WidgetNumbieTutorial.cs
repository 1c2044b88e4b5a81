/*
 * Drives one numbie tile in the tutorial board. OnTouched shows an error popup while the tile is
 * disabled. Once Enable has enabled it for the player's turn, a touch starts PressNumbie. That
 * coroutine blocks further touches through the scene's blockTouch flag and records the tile's
 * coordinates in the scene. It then plays the press and explosion animations and sounds, shows a
 * points popup flying toward the current player's avatar, adds the points to the scene, and
 * deactivates the numbie.
 */
using TaldaRio;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using DeltaDNA;

public class WidgetNumbieTutorial : Button {

    public bool isEnabled
    {
        get;
        private set;
    }

    public int points
    {
        get;
        private set;
    }

    private Animator anim;
    private bool numbiePressed;
    private ParticleSystem sleep;
    private ParticleSystem explosion;
    private bool showSleep;
    private NumbiesTutorialScene sceneScript;
    private WidgetBoardTileTutorial tileScript;

    protected override void OnAwake()
    {
        base.OnAwake();

        sceneScript = GameObject.Find("GameScene").GetComponent<NumbiesTutorialScene>();
        tileScript = GetComponentInParent<WidgetBoardTileTutorial>();

        isEnabled = false;

        anim = GetComponent<Animator>();
        anim.SetBool("Play", false);
        // Random.Range on ints excludes the upper bound, so Speed is 1, 2 or 3.
        anim.SetInteger("Speed", Random.Range(1, 4));
        anim.SetBool("Pressed", false);
        anim.SetBool("Selected", false);


        sleep = this.GetChildWidget<ParticleSystem>("Sleep").particleSystem;
        explosion = this.GetChildWidget<ParticleSystem>("Explosion").particleSystem;

        numbiePressed = false;

        // Takes the score from the label's text, so int.Parse throws if that text is not an
        // integer.
        this.points = int.Parse(GetChildLabel("NumbieValue").text);

        OnTouched = _ =>
        {
            if (!isEnabled)
                ShowErrorMessage(20);

            if (isEnabled && !sceneScript.blockTouch)
            {
                // The points fly to the bot's avatar when it is not the player's turn, and to the
                // player's avatar otherwise.
                var playerPosition = (!sceneScript.isPlayerTurn) ? sceneScript.avatarBot.transform.position : sceneScript.avatarPlayer.transform.position;
                tileScript.selected = true;
                StartCoroutine(PressNumbie(playerPosition, 0f));
            }
        };
    }

    /// <summary>
    /// The prefix is "bad" for negative points and "easy" otherwise. The explosion suffix is "Over"
    /// followed by a random 0 to 5. For example, -3 points can play "badOver4" and then "badBoom".
    /// </summary>
    private IEnumerator PlaySounds(bool explosion, int points)
	{
        string prefix = string.Empty;
        string soundPressSufix = "Press";
        string soundExplosion1Sufix = string.Empty;
        string soundExplosion2Sufix = string.Empty;

        if (points < 0)
        {
            prefix = "bad";
            soundExplosion1Sufix = "Over" + Random.Range(0, 6);
            soundExplosion2Sufix = "Boom";
        }
        else
        {
            prefix = "easy";
            soundExplosion1Sufix = "Over" + Random.Range(0, 6);
            soundExplosion2Sufix = "Boom";
        }

        if (explosion)
        {
            var audio = AudioManager.Instance.LoadSound("Numbies/Audio/Sounds/" + prefix + soundExplosion1Sufix);
            AudioManager.Instance.PlaySound(audio);

            // Starts the "Boom" sound half a second before the first clip ends; if the clip failed
            // to load, it plays right away.
            if (audio != null)
                yield return new WaitForSeconds(audio.clip.length - 0.5f);

            AudioManager.Instance.PlaySound("Numbies/Audio/Sounds/" + prefix + soundExplosion2Sufix);
        }
        else
        {
            AudioManager.Instance.PlaySound("Numbies/Audio/Sounds/" + prefix + soundPressSufix);
        }

        yield return null; 
    }

    public IEnumerator PressNumbie(Vector2 playerPosition, float delay = 0f)
    {
		// The analytics step event is sent before the delay, so it fires even when the press is
		// delayed.
		PSDeltaDNA.Instance.SendEvent("tutorialStep", (parms) => sceneScript.GetDictionaryTutorialStep("numbie", "clicked", tileScript.posX, tileScript.posY, this.points, parms));

        yield return new WaitForSeconds(delay);
		
        anim.SetBool("Play", true);
            anim.SetBool("Pressed", true);

            // Blocks touches on the whole scene, and stores this tile as the move's origin.
            sceneScript.blockTouch = true;
            sceneScript.fromX = tileScript.posX;
            sceneScript.fromY = tileScript.posY;

            StartCoroutine(PlaySounds(false, points));
            yield return new WaitForSeconds(.7f);

            anim.SetBool("Selected", true);
            explosion.Play();

			StartCoroutine(PlaySounds(true, points));

            yield return new WaitForSeconds(2f);
            // Waits for the points popup and the score update to finish before the numbie is
            // hidden.
            yield return StartCoroutine(ShowPoints(points, playerPosition));

        gameObject.SetActive(false);
    }

    private IEnumerator ShowPoints(int points, Vector2 playerPosition)
    {
        OpenPopup<PopupNumbiesPoints>("Numbies/Prefabs/Popups", p => { p.Init(points, 1.4f, playerPosition); });
        // Waits as long as the popup's 1.4-second animation before the score changes.
        yield return new WaitForSeconds(1.4f);

        sceneScript.UpdatePlayerPoints(points);
    }

    public void Enable(bool enable, bool isMyTurn)
    {

        // The widget is always re-enabled, but it only accepts presses when enable and isMyTurn
        // are both true.
        Enable(true);
        isEnabled = (enable && isMyTurn) ? true : false;

        // An inactive numbie, such as one already popped, gets no animator or particle changes.
        if (!gameObject.activeSelf)
            return;

        anim.SetBool("Play", enable);

        // Stops the sleep particles one second later through Unity's Invoke, which finds StopSleep
        // by its name.
        if (!enable || !showSleep)
            Invoke("StopSleep", 1f);
    }

    private void StopSleep()
    {
        sleep.Stop();
    }

    protected override void ScaleUp()
    {
        if (!sceneScript.blockTouch)
        {
            base.ScaleUp();
            anim.SetBool("Pressed", true);
        }
    }

    /// <summary>
    /// Resets Pressed one second after release, so the press animation can play out.
    /// </summary>
    protected override void ScaleDown()
    {
        if (!sceneScript.blockTouch)
        {
            base.ScaleDown();
            StartCoroutine(WaitToScaleDown(1f));
        }
    }

    private IEnumerator WaitToScaleDown(float delay)
    {
        yield return new WaitForSeconds(delay);
        anim.SetBool("Pressed", false);
    }

    private void ShowErrorMessage(int idError)
    {
        OpenPopup<PopupNumbiesGameError>("Numbies/Prefabs/Popups", p => { p.Init(idError); });
    }
}
