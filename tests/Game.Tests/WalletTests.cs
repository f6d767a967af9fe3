/*
 * Boots the game, adds 50 gems and spends 20, checks that an overspend returns false and leaves
 * the balance alone, and checks that the net gain of 30 survives Restart.
 */
using Xunit;

namespace Game.Tests
{
    public class WalletTests : GameRun
    {
        [Fact]
        public void CurrencyAddedAndSpentThroughTheProfileIsSavedAndLoadedByTheNextStart()
        {
            Boot();
            var gems = SingletonInstance<Profile>.Instance.GetWallet(Currency.PremiumCurrency);
            var start = gems.Value;

            gems.Add(50, EconomyTracking.Context.Debug);
            Assert.True(gems.Spend(20, EconomyTracking.Context.Debug));
            Assert.False(gems.Spend(start + 1000, EconomyTracking.Context.Debug));
            Assert.Equal(start + 30, gems.Value);

            Restart();

            Assert.Equal(start + 30, SingletonInstance<Profile>.Instance.GetWallet(Currency.PremiumCurrency).Value);
        }
    }
}
