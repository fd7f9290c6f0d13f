using System.Text;
using System.Threading.Tasks;
using Xunit;

public class SignInTests
{
    [Fact]
    public void ConnectingTheWalletSignsInAndShowsTheHub()
    {
        using var server = Play.StartServer();
        Play.Boot();

        Assert.True(Play.SignIn());

        Assert.True(Play.Until(() => Play.Buttons("FRESH RUN").Length == 1));
        Assert.Equal(WalletManager.Instance.WalletAddress, Run(SupabaseClient.GetProgressionAsync()).wallet_address);
    }

    [Fact]
    public void DecliningTheDisclosureLeavesTheWalletSignedOut()
    {
        using var server = Play.StartServer();
        Play.Boot();

        Assert.False(Play.SignIn(acceptDisclosure: false));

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
        Play.Boot();
        Assert.True(Play.SignIn());
        string oldToken = WalletManager.Instance.AuthToken;

        server.SupersedeSession(WalletManager.Instance.WalletAddress);

        Assert.True(Play.Until(() => Play.Buttons("RECONNECT").Length == 1, 30));
        Assert.False(WalletManager.Instance.IsAuthenticated);
        Play.Click("RECONNECT");
        Assert.True(Play.Until(() => WalletManager.Instance.IsAuthenticated));
        Assert.NotEqual(oldToken, WalletManager.Instance.AuthToken);
    }

    [Fact]
    public void TheServerRefusesACallWithoutATokenAndASignatureOverAnotherMessage()
    {
        using var server = Play.StartServer();
        Play.Boot();
        Play.Click("PLAY OFFLINE");
        var wallet = new Solana.Unity.SDK.InGameWallet(Solana.Unity.SDK.RpcCluster.DevNet);
        var account = Run(wallet.CreateAccount(null, "pw"));
        string address = account.PublicKey.Key;
        string challenge = $"Game Auth v1\nWallet: {address}\nNonce: 0123456789abcdef0123456789abcdef\nTimestamp: {System.DateTime.UtcNow:yyyy-MM-ddTHH:mm:ssZ}";
        string otherSignature = System.Convert.ToBase64String(Run(wallet.SignMessage(Encoding.UTF8.GetBytes(challenge + "!"))));

        Assert.Null(Run(SupabaseClient.GetProgressionAsync()));
        Assert.Null(Run(SupabaseClient.AuthVerifyAsync(address, otherSignature, challenge)));
    }

    static T Run<T>(Task<T> task)
    {
        Assert.True(Play.Until(() => task.IsCompleted));
        return task.Result;
    }
}
