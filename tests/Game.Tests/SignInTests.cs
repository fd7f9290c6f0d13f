/*
 * Checks wallet sign-in against a local test server: a full sign-in that reaches the hub, a
 * declined disclosure that leaves the wallet connected but not signed in, and a session taken over
 * on the server that offers RECONNECT and signs in again with a new token.
 */
using Xunit;

public class SignInTests
{
    [Fact]
    public void ConnectingTheWalletSignsInAndShowsTheHub()
    {
        using var server = Play.StartServer();

        Play.SignIn(server);

        Assert.Single(Play.Buttons("FRESH RUN"));
        // Progression fetched with the new token belongs to the wallet that just signed in.
        Assert.Equal(WalletManager.Instance.WalletAddress, Play.Run(SupabaseClient.GetProgressionAsync()).wallet_address);
    }

    [Fact]
    public void DecliningTheDisclosureLeavesTheWalletSignedOut()
    {
        using var server = Play.StartServer();
        Play.Boot();
        Play.Click("CONNECT WALLET");
        Assert.True(Play.Until(() => Play.Buttons("DECLINE").Length == 1));

        Play.Click("DECLINE");

        // Play.Until with a 1-second limit must return false: no sign-in finishes after DECLINE.
        Assert.False(Play.Until(() => WalletManager.Instance.IsAuthenticated, 1));
        // The wallet stays connected but holds no auth token, and the title screen offers both
        // ways in again.
        Assert.True(WalletManager.Instance.IsConnected);
        Assert.False(SupabaseClient.HasAuthToken);
        Assert.Single(Play.Buttons("CONNECT WALLET"));
        Assert.Single(Play.Buttons("PLAY OFFLINE"));
        Assert.Contains(UnityEngine.Object.FindObjectsByType<UnityEngine.UI.Text>(UnityEngine.FindObjectsSortMode.None), t => t.text.StartsWith("Sign-in did not complete"));
    }

    [Fact]
    public void ASupersededSessionShowsReconnectAndReconnectSignsInAgain()
    {
        using var server = Play.StartServer();
        Play.SignIn(server);
        string oldToken = WalletManager.Instance.AuthToken;

        server.SupersedeSession(WalletManager.Instance.WalletAddress);

        // Waits up to 30 seconds for the client to notice the takeover and show RECONNECT.
        Assert.True(Play.Until(() => Play.Buttons("RECONNECT").Length == 1, 30));
        Assert.False(WalletManager.Instance.IsAuthenticated);
        Play.Click("RECONNECT");
        Assert.True(Play.Until(() => WalletManager.Instance.IsAuthenticated));
        // Signing in again must issue a different token from the one that was taken over.
        Assert.NotEqual(oldToken, WalletManager.Instance.AuthToken);
    }
}
