/*
 * Defines two resource-backed sound banks, one for UI clicks and one for game background music,
 * and a shouter base that registers both when it starts. The game bank is registered second, so
 * for any key that both banks provide, the game bank wins the lookup. GetKeys exposes the
 * CommonShouterKeys enum names as the known keys.
 */
using System.Collections.Generic;
using TaldaRio.Extensions;

namespace TaldaRio
{
    public class CommonShouterBank : ShouterBankFromResources
    {
        protected override void InitBank()
        {
            base.InitBank();

            AddToBank(CommonShouterKeys.ButtonClick, Ls("btn-click"));
        }

        protected override bool IsGameBank()
        {
            // The common bank reports itself as not a game bank, and the game bank below reports
            // true.
            return false;
        }
    }

    public class GameShouterBank : ShouterBankFromResources
    {
        protected override void InitBank()
        {
            base.InitBank();

            AddToBank(CommonShouterKeys.BackgroundMusic, Ls("background"));
            AddToBank(CommonShouterKeys.BackgroundMusicGame, Ls("background-game"));
        }

        protected override bool IsGameBank()
        {
            return true;
        }
    }

    public class CommonShouter<T> : Shouter<T> where T : CommonShouter<T>
    {
        protected override void InitBanks()
        {
            base.InitBanks();

            RegisterBank(new CommonShouterBank());
            RegisterBank(new GameShouterBank());
        }

        public override List<string> GetKeys()
        {
            var keysList = new List<string>();
            keysList.AddRange(typeof(CommonShouterKeys).EnumNames());
            return keysList;
        }
    }
}
