/*
 * Daily bonus wheel: Init loads one prize per slice, the spin button starts a random spin and asks
 * the server to collect the bonus, and StopAtPrize then halts on the slice that carries the
 * server's prize. Spins are ignored until Init has accepted a prize list.
 */
using System;
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
    public class DailyBonusRoulette : Roulette
    {
        public Button SpinButton { get; private set; }
        int[] prizes;

        protected override void OnAwake()
        {
            base.OnAwake();
            this.SpinButton = GetChildButton("SpinButton");
            this.SpinButton.Map(delegate (Button button)
            {
                button.OnTouched = delegate(Button _)
                {
                    DoSpin();
                };
            });
        }

        public void Init(int[] prizes)
        {
            // An array whose length differs from the slice count is rejected with a warning and
            // leaves any earlier prizes in place.
            if (prizes.Length == Slices)
            {
                this.prizes = prizes;
                for (int i = 0; i < Slices; i++)
                {
                    // Slices of any other type are skipped and keep their labels.
                    DailyBonuRouletteSlice slice = SliceList[i] as DailyBonuRouletteSlice;
                    if (slice != null)
                    {
                        slice.SetPrize(prizes[i]);
                    }
                }
            }
            else
            {
                Debug.LogWarning(string.Format("Server gave us a wheel that has not the same number of slices that our Roulett! Server:{0} expected:{1}", prizes.Length , Slices));
            }
        }

        private void DoSpin()
        {
            if (prizes == null || prizes.Length == 0)
                return;

            SpinButton.Disable();
            // The wheel starts spinning before the server answers; StopAtPrize is expected once
            // the result is known.
            SpinRandom(5, 10);
            gameClient.CollectDailyBonus();
        }

        public void StopAtPrize(int prize)
        {
            // With duplicate values, the first matching slice is used; an unknown prize stops at a
            // random slice.
            int ind = System.Array.IndexOf(prizes, prize);
            if (ind != -1)
            {
                this.StopAt(ind);
            }
            else
            {
                StopAtRandom();
            }
        }

    }


    public class DailyBonuRouletteSlice : RouletteSlice
    {
        public int Prize
        {
            get;
            private set;
        }

        public void SetPrize(int prize)
        {
            this.Prize = prize;
            UpdateSlice();
        }

        protected override string GetLabelText()
        {
            // Outside play mode the label shows a fixed sample value so the editor has text to lay
            // out.
            return !Application.isPlaying ? "100,000" : Prize.ToStringLocale();
        }
    }
}
