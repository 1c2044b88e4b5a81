/*
 * Shows the player's coin and credit balances, the buttons that request currency packs, and
 * floating labels with the amount when a balance changes. OnAwake hides the amount labels; OnStart
 * wires the buttons, subscribes to the player's variable updates and shows the starting balances
 * without animation; OnDie unsubscribes. Each update either snaps the counters to the new balances
 * or, when animated, compares them with the last seen amounts to show the change and count up or
 * down to the new value.
 */
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;

public class UserEconomyInfoWidget : WidgetContainer
{
    private float duration;
    private tk2dTextMesh coinsAddedLabel;
    private tk2dTextMesh creditsAddedLabel;
    private LabelAnimatedNumber labelCoins;
    private LabelAnimatedNumber labelCredits;
    private tk2dSprite levelPowerUp;

    /// <summary>
    /// Last balances seen; their difference from the live values is the amount shown in the added
    /// labels.
    /// </summary>
    private long lastCoinAmount;
    private long lastCreditAmount;

    protected override void OnAwake()
    {
        base.OnAwake();
        coinsAddedLabel = GetChildLabel("LabelCoinsAdded");
        creditsAddedLabel = GetChildLabel("LabelCreditsAdded");

        labelCoins = GetChildWidget<LabelAnimatedNumber>("LabelNumCoins");
        labelCredits = GetChildWidget<LabelAnimatedNumber>("LabelNumCredits");

        levelPowerUp = GetChildSprite("CoinsLevelUpRay");


        if (coinsAddedLabel)
        {
            coinsAddedLabel.SetActive(false);
        }

        if (creditsAddedLabel)
        {
            creditsAddedLabel.SetActive(false);
        }
    }

    protected override void OnStart()
    {
        base.OnStart();
        Button buttonCoins = GetChildButton("ButtonCoins");
        Button buttonCredits = GetChildButton("ButtonCredits");

        if (buttonCoins)
        {
            buttonCoins.OnTouched = delegate(Button button) { gameClient.RequestCurrencyPacks(CurrencyPack.COINS__); };
        }

        if (buttonCredits)
        {
            buttonCredits.OnTouched = delegate(Button button) { gameClient.RequestCurrencyPacks(CurrencyPack.CREDITS_); };
        }
        
        // Removing the handler first keeps it from being attached twice if OnStart runs again for
        // the same player.
        gameClient.Player.OnUserVariablesUpdated -= OnUserVariablesUpdated;
        gameClient.Player.OnUserVariablesUpdated += OnUserVariablesUpdated;        

        lastCoinAmount   = gameClient.Player.UserVariables.Coins;
        lastCreditAmount = gameClient.Player.UserVariables.Credits;

        if (labelCoins)
        {
            labelCoins.ForceValue(lastCoinAmount);
        }

        if (labelCredits)
        {
            labelCredits.ForceValue(lastCreditAmount);
        }

        if (levelPowerUp)
        {
            levelPowerUp.gameObject.SetActive(false);
        }

        // Time the counters take to reach a new value, passed on in UpdatePlayerAttribute.
        duration = 4; // seconds
    }

    protected override void OnDie()
    {
        gameClient.Player.OnUserVariablesUpdated -= OnUserVariablesUpdated;
        base.OnDie();
    }

    public void OnUserVariablesUpdated(bool animate)
    {
        // Does nothing unless the variables exist and the player's NotifyVariablesUpdated flag is
        // set.
        if (gameClient.Player.UserVariables != null && gameClient.Player.NotifyVariablesUpdated)
        {
            if (animate)
            {
                if (labelCoins)
                {
                    // The coin baseline only moves inside this block, so in animated updates it is
                    // tracked only while labelCoins exists.
                    if (lastCoinAmount != gameClient.Player.UserVariables.Coins)
                    {
                        // For example, last 1000 and now 1250 gives 250, which opens the coins
                        // popup and shows "+250"; now 900 gives -100, which opens no popup and
                        // gets no "+" prefix.
                        long difference = gameClient.Player.UserVariables.Coins - lastCoinAmount;
                        bool isAddingCoin = difference >= 0;

                        if (isAddingCoin)
                            gameClient.OpenPopupCurrencyAdded(CurrencyType.Coins, 0);

                        lastCoinAmount = gameClient.Player.UserVariables.Coins;
                        
                        if (this.coinsAddedLabel)
                        {
                            this.coinsAddedLabel.SetActive(true);
                            this.coinsAddedLabel.text = isAddingCoin ? "+" + difference.ToStringLocale() : difference.ToStringLocale();

                            var anim = coinsAddedLabel.GetComponent<Animation>();
                            anim.Stop();
                            // Stopping first makes the animation restart from its beginning when
                            // changes arrive one after another.
                            anim.Play();
                        }
                    }

                    // Runs even when the balance did not change, setting the counter's target to
                    // the current balance.
                    UpdatePlayerAttribute(TaldaRio.CurrencyType.Coins);
                }

                if (labelCredits)
                {
                    if (lastCreditAmount != gameClient.Player.UserVariables.Credits)
                    {
                        long difference = gameClient.Player.UserVariables.Credits - lastCreditAmount;
                        bool isAddingCredit = difference >= 0;

                        // Unlike the coin popup, the credit popup receives the amount gained, cast
                        // to int.
                        if (isAddingCredit)
                            gameClient.OpenPopupCurrencyAdded(CurrencyType.Credits, (int)difference);

                        lastCreditAmount = gameClient.Player.UserVariables.Credits;

                        if (this.creditsAddedLabel)
                        {
                            this.creditsAddedLabel.SetActive(true);
                            this.creditsAddedLabel.text = isAddingCredit ? "+" + difference.ToStringLocale() : difference.ToStringLocale();

                            var anim = creditsAddedLabel.GetComponent<Animation>();
                            anim.Stop();
                            anim.Play();
                        }
                    }

                    UpdatePlayerAttribute(TaldaRio.CurrencyType.Credits);
                }
            }
            else
            {
                // Without animation, the baselines and counters jump straight to the current
                // balances, so no amount label or popup appears.
                lastCoinAmount = gameClient.Player.UserVariables.Coins;
                lastCreditAmount = gameClient.Player.UserVariables.Credits;

                if (labelCoins)
                {
                    labelCoins.ForceValue(lastCoinAmount);
                }

                if (labelCredits)
                {
                    labelCredits.ForceValue(lastCreditAmount);
                }
            }

            if (levelPowerUp)
            {
                levelPowerUp.gameObject.SetActive(false);
            }
        }
    }

    public void UpdatePlayerAttribute(TaldaRio.CurrencyType type)
    {
        // Any type other than Coins or Credits maps to no label and is ignored.
        LabelAnimatedNumber labelAnimNumber = (type == TaldaRio.CurrencyType.Coins) ? labelCoins : (type == TaldaRio.CurrencyType.Credits) ? labelCredits : null;

        if (labelAnimNumber != null)
        {
            labelAnimNumber.Duration = this.duration;
            labelAnimNumber.SetNextValue((type == TaldaRio.CurrencyType.Coins) ? gameClient.Player.UserVariables.Coins : gameClient.Player.UserVariables.Credits);
        }
    }
}
