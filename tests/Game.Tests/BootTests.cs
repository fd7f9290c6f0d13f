/*
 * Boots to the title screen and checks that the hub's buttons appear only after PLAY OFFLINE,
 * which also puts the wallet in local mode.
 */
using Xunit;

public class BootTests
{
    [Fact]
    public void PlayingOfflineFromTheTitleShowsTheHub()
    {
        Play.Boot();
        Assert.Empty(Play.Buttons("FRESH RUN"));

        Play.Click("PLAY OFFLINE");

        Assert.True(WalletManager.Instance.IsLocalMode);
        foreach (string label in new[] { "FRESH RUN", "CHARACTER", "STORE", "ADVENTURER'S GUILD", "HOW TO PLAY" })
            Assert.Single(Play.Buttons(label));
        Assert.DoesNotContain(Play.Log, line => line.StartsWith("Exception"));
    }
}
