/*
 * Lets the player set up a new game in one world: table size, game duration and bet. It then asks
 * the server for a room against a random or a chosen rival. OnAwake caches the child widgets, and
 * OnStart wires the paired check boxes and the buttons. Init fills in the world's text, colors,
 * level lock, durations and bet slider, and it writes to the widgets from OnAwake at once. The
 * slider callback keeps betCoins current, and both CreateGame overloads send it along with the
 * checked board and duration.
 */
using UnityEngine;
using TaldaRio;
using System;
using Sfs2X.Entities.Data;

public class PopupNumbiesCreateGame : TaldaRio.Popup
{
	protected NumbiesGameClient numbiesGameClient;
	private tk2dSlicedSprite spriteBackground;
    private tk2dTextMesh labelTypeRoom;
	private tk2dSlicedSprite spriteConfigSizeBg;
	private tk2dSlicedSprite spriteConfigDurationBg;
	private tk2dSlicedSprite spriteConfigBetBg;

	private CheckBox checkBoxTableSize1;
	private CheckBox checkBoxTableSize2;
	private tk2dSprite spriteLocked;
	private tk2dTextMesh labelMinLevel;

	private CheckBox checkBoxDuration1;
	private CheckBox checkBoxDuration2;
	private tk2dTextMesh labelDurationDescription1;
	private tk2dTextMesh labelDurationDescription2;

	private long betCoins;
	/// <summary>
	/// This is the smallest bet and the unit every bet band is built from. Init overwrites it and
	/// starts betCoins at the same value.
	/// </summary>
	private long minCoins = 50;
	private int worldType;

    private tk2dTextMesh labelBetPrice;
    private Slider slider;
    /// <summary>
    /// DrawBet multiplies this by the slider step, so it counts steps: the slider starts ten steps
    /// in.
    /// </summary>
    private float defaultSliderPercent = 10;

	protected override void OnAwake()
	{
		base.OnAwake();

		// On a 3:4 screen the popup is enlarged by 10 percent in x and y.
		if (PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.AspectRatio == ScreenAspectRatio.Ratio3X4)
		{
			transform.localScale = new Vector3(1.1f, 1.1f, 1);
		}

		checkBoxTableSize1 = GetChildCheckBox("CheckBoxTableSize1");
		checkBoxTableSize2 = GetChildCheckBox("CheckBoxTableSize2");
		spriteLocked = GetChildSprite("SpriteLocked");
		labelMinLevel = GetChildLabel("LabelMinLevel");

		checkBoxDuration1 = GetChildCheckBox("CheckBoxDuration1");
		checkBoxDuration2 = GetChildCheckBox("CheckBoxDuration2");
		labelDurationDescription1 = GetChildLabel("LabelDurationDescription1");
		labelDurationDescription2 = GetChildLabel("LabelDurationDescription2");

		labelBetPrice = GetChildLabel("LabelBetPrice");

		spriteBackground = GetChildSlicedSprite("SpriteBg");
        labelTypeRoom = GetChildLabel("LabelTypeRoom");

		spriteConfigSizeBg = GetChildSlicedSprite("GameTableSize");
		spriteConfigDurationBg = GetChildSlicedSprite("GameDuration");
		spriteConfigBetBg = GetChildSlicedSprite("GameBet");

		numbiesGameClient = gameClient as NumbiesGameClient;
	}

	protected override void OnStart()
	{
		base.OnStart();

		// Each pair works as a radio choice: touching one box checks it and unchecks its partner.
		checkBoxTableSize1.OnTouched += (Button _) =>
		{
			checkBoxTableSize2.Uncheck(true);
			checkBoxTableSize1.Check(true);
		};
		checkBoxTableSize2.OnTouched += (Button _) =>
		{
			checkBoxTableSize1.Uncheck(true);
			checkBoxTableSize2.Check(true);
		};
		checkBoxDuration1.OnTouched += (Button _) =>
		{
			checkBoxDuration1.Check(true);
			checkBoxDuration2.Uncheck(true);
		};
		checkBoxDuration2.OnTouched += (Button _) =>
		{
			checkBoxDuration1.Uncheck(true);
			checkBoxDuration2.Check(true);
		};

		// The defaults are the first table size and the first duration.
		checkBoxTableSize1.Check(true);
		checkBoxDuration1.Check(true);

        // Plain assignment replaces any handlers already on these buttons, unlike the += used for
        // the check boxes.
        GetChildButton("ButtonClose").OnTouched = (Button _) =>
        {
            Close();
        };

        GetChildButton("ButtonRandomRival").OnTouched = (Button _) =>
        {
            CreateGame();
        };

        GetChildButton("ButtonChooseRival").OnTouched = (Button _) =>
        {
            OpenPopup<PopupNumbiesChooseRival>("Numbies/Prefabs/Popups",
                (PopupNumbiesChooseRival p) =>
                {
					p.Init(gameClient.Player.Friends);
                });
        };
    }

	public void Init(int worldType, int minCoins)
	{
		this.minCoins = minCoins;
		betCoins = minCoins;
		this.worldType = worldType;

		// The handler captures this worldType, and because it is assigned, calling Init again
		// replaces it.
		GetChildButton("ButtonHelp").OnTouched = (Button _) =>
		{
			OpenPopup<PopupNumbiesHelp>("Numbies/Prefabs/Popups",
                (PopupNumbiesHelp p) =>
                {
                    p.Init(worldType);
                });
		};
        
		LoadAssets(worldType);

		// The third level range is read only when more than three exist; otherwise minLevel is 0.
		// The larger table unlocks only above that level: with minLevel 10, a level-10 player
		// stays locked and the label shows 11.
		int minLevel = gameClient.LevelRanges.Length > 3 ? gameClient.LevelRanges[2] : 0;
		if (minLevel < gameClient.Player.UserVariables.Level)
		{
			spriteLocked.gameObject.SetActive(false);
		}
		else
		{
			checkBoxTableSize2.SetOpacity(0.5f);
			checkBoxTableSize2.Disable();
			labelMinLevel.text = PersistentSingleton<Locales, HideInHierarchy>.GetInstance().Get("PopupNumbiesCreateGame.MinLevel", (minLevel + 1).ToString());
		}

		// worldType is 1-based: world 2 reads mode index 1 and needs at least two modes. Without
		// modes, the duration labels keep their existing text.
		if (numbiesGameClient.Modes != null && numbiesGameClient.Modes.Size() >= worldType)
		{
			ISFSObject mode = numbiesGameClient.Modes.GetSFSObject(worldType-1);
			// Milliseconds become seconds. The fast time is shown in minutes and seconds, the slow
			// time in days.
			long msSlowGame = mode.GetLong("msSlowGame") / 1000;
			long msFastGame = mode.GetLong("msFastGame") / 1000;
			
			string timeSlowGame = TimeUtils.ParseTime(msSlowGame, TimeUtils.DisplayType.DaysNoZeros);
			string timeFastGame = TimeUtils.ParseTime(msFastGame, TimeUtils.DisplayType.MinutesSecondsNoZeros);

			labelDurationDescription1.text = PersistentSingleton<Locales, HideInHierarchy>.GetInstance().Get("Numbies.Duration.TimeFast", timeFastGame);
			labelDurationDescription2.text = PersistentSingleton<Locales, HideInHierarchy>.GetInstance().Get("Numbies.Duration.TimeSlow", timeSlowGame);
		}

        DrawBet();
	}

	private void LoadAssets(int worldType)
    {
        labelTypeRoom.text = PersistentSingleton<Locales, HideInHierarchy>.GetInstance().Get("Numbies.World." + worldType);
		spriteBackground.SetSprite("background" + worldType);
		
		Color sliceColor = spriteConfigSizeBg.color;

		// Worlds 1 to 4 get their own panel color. Any other value keeps the size panel's current
		// color, which all three panels then share.
		switch(worldType)
		{
		case 1:
			sliceColor = new Color32((byte)64, (byte)176, (byte)234, (byte)255);
			break;
		case 2:
			sliceColor = new Color32((byte)99, (byte)220, (byte)255, (byte)255);
			break;
		case 3:
			sliceColor = new Color32((byte)171, (byte)207, (byte)90, (byte)255);
			break;
		case 4:
			sliceColor = new Color32((byte)255, (byte)192, (byte)0, (byte)255);
			break;
		}

		spriteConfigSizeBg.color = spriteConfigBetBg.color = spriteConfigDurationBg.color = sliceColor;
    }

    /// <summary>
    /// Splits the slider into numSlices steps across five coin bands. Each band uses a coarser step
    /// than the one before, and the maximum is capped near 99 slices. For example, with minCoins 50
    /// and 2000 coins, the first band gives 2000/50 - 1 = 39 slices. Below 2 * minCoins coins there
    /// are no slices, and the bet stays at minCoins.
    /// </summary>
    private void DrawBet()
    {
        long coins = gameClient.Player.UserVariables.Coins;
        long numSlices = Math.Max(0, coins < minCoins * 100 ? (coins / minCoins) - 1 :
					coins < minCoins * 180 ? ((coins - (minCoins * 20)) / (minCoins * 2)) + 20-1 :
					coins < minCoins * 660 ? ((coins - (minCoins * 60)) / (minCoins * 10)) + 40-1 :
					coins < minCoins * 1060 ? ((coins - (minCoins * 260)) / (minCoins * 20)) + 60-1 :
					coins < minCoins * 4460 ? ((coins - (minCoins * 660)) / (minCoins * 200)) + 80-1 :
					99);
        
        slider = GetChildWidget<Slider>("Slider");
        
        slider.Max = 1.0f;
        slider.Continous = true;
        // Max(1, ...) avoids a division by zero when numSlices is 0.
        slider.Step = 1.0f / Math.Max(1, numSlices);
        slider.UnitIncrementButtons = false;

        slider.OnValueChanged += (float oldValue, float newValue, float sanitizedValue) =>
        {
			// Maps the slider value back to a step. For example, 0.5 with 39 slices gives 0.5 * 39
			// + 1 = 20.5, which the cast truncates to 20.
			long newRoundedCoins = (long)(newValue * numSlices + 1f);
			// Steps are priced by the same bands as numSlices: the first 20 steps cost minCoins
			// each, the next 20 cost 2 * minCoins, then 10, 20 and 200 times minCoins. Below 100 *
			// minCoins coins, every step costs minCoins. With minCoins 50 and 6000 coins,
			// numSlices is (6000 - 1000) / 100 + 19 = 69. The slider's top gives step 70, so the
			// bet is 1000 + 50 * 100 = 6000.
			betCoins = coins < minCoins * 100 || newRoundedCoins <= 20 ? newRoundedCoins * minCoins :
					 coins < minCoins * 180 || newRoundedCoins <= 40 ? minCoins * 20 + (newRoundedCoins - 20) * (minCoins * 2) :
					 coins < minCoins * 660 || newRoundedCoins <= 60 ? minCoins * 60 + (newRoundedCoins - 40) * (minCoins * 10) :
			       	 coins < minCoins * 1060 || newRoundedCoins <= 80 ? minCoins * 260 + (newRoundedCoins - 60) * (minCoins * 20) :
					 coins < minCoins * 4460 || newRoundedCoins <= 99 ? minCoins * 660 + (newRoundedCoins - 80) * (minCoins * 200) :
					 (int)(coins / minCoins) * minCoins;
			           
            labelBetPrice.text = betCoins.ToString();
        };

        slider.SliderValue = defaultSliderPercent * slider.Step;
    }

	public void CreateGame()
	{
		// Only this overload shows the loading popup before sending the request.
		OpenPopup<PopupLoading>((PopupLoading p) =>
		{
			p.SetText(PersistentSingleton<Locales, HideInHierarchy>.GetInstance().Get("PopupLoading.creatingGame"), String.Empty);
		},null, "popupLoading");

		// Passes 0 as the rival id where the other overload passes a chosen one; the room type is
		// M followed by the world number.
		numbiesGameClient.RequestRoomNew(
			betCoins, 
			GetSelectedBoard(), 
			"M" + worldType, 
			0, 
			GetSelectedDuration(),
			false);
	}

	public void CreateGame(long rivalId)
	{
		numbiesGameClient.RequestRoomNew(
			betCoins, 
			GetSelectedBoard(), 
			"M" + worldType, 
			rivalId, 
			GetSelectedDuration(),
			false);
	}

	private int GetSelectedBoard()
	{
		// Returns 1 for the first table size and 0 for the second.
		return checkBoxTableSize1.IsChecked() ? 1 : 0;
	}

	private bool GetSelectedDuration()
	{
		// True when the first duration box is checked; Init gives that box's label the fast-game
		// time.
		return checkBoxDuration1.IsChecked() ? true : false;
	}

	public override void OutroTween()
	{
        NodeActionMoveTo moveTween = new NodeActionMoveTo(0.8f, new Vector2(0, -1500f), false);
        moveTween.Interpolator = new Interpolator.ElasticOut(0.6f);

        NodeActionInvoke onPreDestroy = new NodeActionInvoke(() => 
        {
            if (OnPreDestroy != null)
                OnPreDestroy(this);
        });

		NodeActionInvoke destroyPopup = new NodeActionInvoke(() => GameObject.Destroy(gameObject));

        // Slides down 1500 units, then raises OnPreDestroy, then destroys the popup, in that
        // order.
        NodeActionSequence sequence = new NodeActionSequence(moveTween, onPreDestroy, destroyPopup);
		RunAction(sequence);
	}

    public override void IntroTween()
    {
		NodeActionMoveTo moveTween = new NodeActionMoveTo(0.8f, Vector2.zero, false);
        moveTween.Interpolator = new Interpolator.ElasticOut(0.6f);

		RunAction(moveTween);
    }
}
