/*
 * Shows the player's level, level progress bar, point totals and experience gained, refreshing
 * whenever the player's variables change. OnStart caches the child widgets, takes the current
 * points as the baseline, subscribes and runs one update at once so the labels fill right away;
 * OnDie unsubscribes. Each update compares the points with the baseline to show the gain, then
 * moves the baseline up to the new points.
 */
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;

public class UserLevelInfoWidget : WidgetContainer
{
	private tk2dTextMesh    levelLabel;
	private CustomShader    levelBarShader;
	private tk2dSprite      levelPowerUp;
	private tk2dTextMesh    levelPowerUpLabel;

    private tk2dTextMesh    labelTotalPoints;
    private tk2dTextMesh    labelNextLevel;
    private tk2dTextMesh labelExpAdded;

	public bool UseDefaultColors = true;

    /// <summary>
    /// Points at the last update; gains shown in labelExpAdded are measured from this baseline.
    /// </summary>
    private long expAdded;

	protected override void OnStart()
    {
        base.OnStart();
		levelLabel          = GetChildLabel("levelStarLabel");
		levelBarShader      = GetChildSprite("levelBarBar") ? GetChildSprite("levelBarBar").GetComponent<CustomShader>() : null;
        levelPowerUp        = GetChildSprite("levelUpDot");
		levelPowerUpLabel   = GetChildLabel("levelUpLabel");

        labelTotalPoints    = GetChildLabel("LabelTotalPoints");
        labelNextLevel      = GetChildLabel("LabelNextLevel");
        labelExpAdded       = GetChildLabel("LabelExpAdded");

        if (labelExpAdded)
            labelExpAdded.SetActive(false);

        this.expAdded = this.gameClient.Player.UserVariables.UserPoints;

        gameClient.Player.OnUserVariablesUpdated -= OnUserVariablesUpdated;
        gameClient.Player.OnUserVariablesUpdated += OnUserVariablesUpdated;
        // The baseline equals the current points here, so this first call opens no popup and shows
        // no gain label.
        OnUserVariablesUpdated(false);
	}

    protected override void OnDie()
    {
        gameClient.Player.OnUserVariablesUpdated -= OnUserVariablesUpdated;
        base.OnDie();
    }

    private void OnUserVariablesUpdated(bool animate)
    {
        if (gameClient.Player.UserVariables != null)
        {
            if (levelLabel)
            {
                levelLabel.text = gameClient.Player.UserVariables.Level.ToString();
            }

            if (levelBarShader)
            {
                // NextLevelPct is a percentage, so 45 becomes an _Alpha of 0.45 for the bar.
                levelBarShader.SetParam(new CustomShader.CustomParam("_Alpha", CustomShader.ParamType.Float, GameController.GetInstance().Client.Player.UserVariables.NextLevelPct / 100f));

                if (UseDefaultColors)
                {
                    // Dividing byte channel values by 255 gives the 0 to 1 range that Color uses.
                    levelBarShader.SetParam(new CustomShader.CustomParam("_FirstColor", CustomShader.ParamType.Color, new Color(132 / 255f, 201 / 255f, 252 / 255f, 255 / 255f)));
                    levelBarShader.SetParam(new CustomShader.CustomParam("_SecondColor", CustomShader.ParamType.Color, new Color(255 / 255f, 255 / 255f, 255 / 255f, 255 / 255f)));
                }
            }

            if (levelPowerUpLabel)
            {
                levelPowerUpLabel.text = "100%";
            }

            if (levelPowerUp)
            {
                levelPowerUp.gameObject.SetActive(false);
            }

            if(labelTotalPoints)
            {
                labelTotalPoints.text = gameClient.Player.UserVariables.UserPoints.ToStringLocale(); 
            }
            
            if (labelNextLevel)
            {
                labelNextLevel.text = gameClient.Player.UserVariables.LevelPointsMax.ToStringLocale();
            }

            if(labelExpAdded && this.expAdded != gameClient.Player.UserVariables.UserPoints)
            {
                labelExpAdded.SetActive(true);
                var anim = labelExpAdded.GetComponent<Animation>();
                anim.Stop();
                anim.Play();
                // For example, a baseline of 1200 and current points of 1350 show 150.
                labelExpAdded.text = (gameClient.Player.UserVariables.UserPoints - this.expAdded).ToStringLocale();
            }

            // Moving the baseline after the popup means each gain is reported only once.
            if(this.expAdded != gameClient.Player.UserVariables.UserPoints)
            {
                gameClient.OpenPopupCurrencyAdded(CurrencyType.Exp, 0);
                this.expAdded = gameClient.Player.UserVariables.UserPoints;
            }
        }
    }
}
