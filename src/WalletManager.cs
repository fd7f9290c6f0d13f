using System;
using System.Threading.Tasks;
using UnityEngine;
using Solana.Unity.SDK;
using Solana.Unity.Rpc;
using Solana.Unity.Rpc.Types;
using Wallet = Solana.Unity.Wallet;

/// <summary>
/// WalletManager: Gère la connexion au SDK Solana et l'état du portefeuille.
/// </summary>
public class WalletManager : MonoBehaviour
{
    public static WalletManager Instance { get; private set; }

    private const string APP_NAME = "EDGE:Survive";
    private const string APP_IDENTITY_URI = "https://studio.example";
    private const string APP_ICON_URI = "/favicon.ico";

    // On utilise l'InGameWallet (compte local chiffré) qui ne nécessite ni Seed Vault hardware
    // ni app Phantom/Solflare.
    private const string LOCAL_WALLET_PASSWORD = "edge-survive-local-dev";

    private Solana.Unity.SDK.WalletBase wallet;
    private string walletAddress;
    private string authToken;
    private long authExpiresAtUnix;
    // Local mode : le joueur peut jouer sans connecter de wallet.
    private bool isLocalMode;
    private bool isConnecting;
    private bool isAuthenticated;

    // PlayerPrefs keys
    private const string KEY_LAST_WALLET = "edge_last_wallet_address";
    private const string KEY_LOCAL_MODE = "edge_local_mode";
    private DateTime cachedCcoreReadAt = DateTime.MinValue;
    private long cachedCcoreDust;
    private bool ccoreReadInFlight;
    private const int CCORE_CACHE_TTL_SECONDS = 30;

    /// <summary>
    /// Local mode hides any address, so both IsConnected and IsAuthenticated read false.
    /// </summary>
    public bool IsConnected => !string.IsNullOrEmpty(walletAddress) && !isLocalMode;
    public bool IsAuthenticated => isAuthenticated && IsConnected;
    public bool IsLocalMode => isLocalMode;
    public bool IsConnecting => isConnecting;
    public string WalletAddress => walletAddress;
    public string AuthToken => authToken;
    public long AuthExpiresAtUnix => authExpiresAtUnix;

    // Détecte un token expirant dans moins d'1 minute pour proactive refresh
    public bool IsTokenExpiringSoon {
        get {
            // With no expiry stored this reads false, while IsTokenExpired reads true. Example:
            // expiry 1000, now 950, 50 < 60 gives true.
            if (authExpiresAtUnix <= 0) return false;
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            return (authExpiresAtUnix - now) < 60;
        }
    }

    public bool IsTokenExpired {
        get {
            if (authExpiresAtUnix <= 0) return true;
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            return now >= authExpiresAtUnix;
        }
    }

    /// <summary>
    /// Adresse wallet issue d'une session précédente, disponible même sans avoir cliqué
    /// "CONNECT WALLET". Vide si aucune session.
    /// Sert uniquement à l'affichage cosmétique de l'écran principal.
    /// </summary>
    public string CachedWalletAddress => PlayerPrefs.GetString(KEY_LAST_WALLET, null);

    public event System.Action<string> OnWalletConnected;
    public event System.Action OnWalletDisconnected;
    public event System.Action OnEnteredLocalMode;
    public event System.Action<string> OnAuthenticated;
    public event System.Action OnSessionSuperseded;
    public event System.Action<long> OnCcoreBalanceChanged;

    public long CachedCcoreDust => cachedCcoreDust;
    /// <summary>
    /// MinValue marks "never read", which is never fresh.
    /// </summary>
    public bool HasFreshCcoreBalance => cachedCcoreReadAt != DateTime.MinValue
        && (DateTime.UtcNow - cachedCcoreReadAt).TotalSeconds < CCORE_CACHE_TTL_SECONDS;

    private void Awake()
    {
        // Duplicates are destroyed before subscribing, so only Instance holds the static
        // SupabaseClient handler that OnDestroy removes.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        // Only local mode is restored. The address always starts null, so IsConnected stays false
        // until ConnectWalletAsync even after a past session.
        isLocalMode = PlayerPrefs.GetInt(KEY_LOCAL_MODE, 0) == 1;
        walletAddress = null;
        SupabaseClient.OnSessionSuperseded += HandleSessionSuperseded;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            SupabaseClient.OnSessionSuperseded -= HandleSessionSuperseded;
            Instance = null;
        }
    }

    /// <summary>
    /// The wallet and address are kept, so IsConnected stays true and AuthenticateAsync can run
    /// again.
    /// </summary>
    private void HandleSessionSuperseded()
    {
        authToken = null;
        authExpiresAtUnix = 0L;
        isAuthenticated = false;
        SupabaseClient.SetAuthToken(null);
        OnSessionSuperseded?.Invoke();
    }

    public async Task<bool> ConnectWalletAsync()
    {
        // A concurrent call returns false at once and does not wait for the first attempt.
        if (isConnecting) return false;
        isConnecting = true;
        try
        {
            wallet = BuildWallet();
            // Login-or-CreateAccount pattern :
            // un seul appui sur CONNECT doit suffire à la première connexion.
            // wallet.Login() retourne null si aucun compte provisionné — on
            // tombe alors sur InGameWallet.CreateAccount() si on a ce type.
            Wallet.Account account = await wallet.Login(LOCAL_WALLET_PASSWORD);
            // Login gives null when no account exists. Only InGameWallet can create one; any other
            // wallet type ends in return false below.
            if (account == null)
            {
                if (wallet is Solana.Unity.SDK.InGameWallet ingameWallet)
                {
                    account = await ingameWallet.CreateAccount(null, LOCAL_WALLET_PASSWORD);
                }
            }
            // Nothing is saved and no event fires until a public key exists.
            if (account == null || account.PublicKey == null) return false;

            walletAddress = account.PublicKey.Key;
            isLocalMode = false;
            PlayerPrefs.SetString(KEY_LAST_WALLET, walletAddress);
            PlayerPrefs.SetInt(KEY_LOCAL_MODE, 0);
            PlayerPrefs.Save();
            OnWalletConnected?.Invoke(walletAddress);
            return true;
        }
        catch (System.Exception)
        {
            return false;
        }
        finally
        {
            isConnecting = false;
        }
    }

    public void Disconnect()
    {
        if (wallet != null) wallet.Logout();
        wallet = null;
        walletAddress = null;
        // Reset l'authToken (sinon un login suivant avec
        // un wallet différent contre un token encore valide → mismatch 401)
        authToken = null;
        authExpiresAtUnix = 0;
        isAuthenticated = false;
        SupabaseClient.SetAuthToken(null);
        PlayerPrefs.DeleteKey(KEY_LAST_WALLET);
        PlayerPrefs.SetInt(KEY_LOCAL_MODE, 0);
        isLocalMode = false;
        PlayerPrefs.Save();
        OnWalletDisconnected?.Invoke();
    }

    /// <summary>
    /// The wallet and auth fields are left as they are. IsConnected and IsAuthenticated still read
    /// false because isLocalMode is set.
    /// </summary>
    public void EnterLocalMode()
    {
        isLocalMode = true;
        walletAddress = null;
        PlayerPrefs.SetInt(KEY_LOCAL_MODE, 1);
        PlayerPrefs.DeleteKey(KEY_LAST_WALLET);
        PlayerPrefs.Save();
        OnEnteredLocalMode?.Invoke();
    }

    public async Task<bool> AuthenticateAsync()
    {
        if (wallet == null || string.IsNullOrEmpty(walletAddress)) return false;
        // Wallet Disclosure avant signature.
        // L'utilisateur voit le rôle du wallet avant de signer le challenge.
        // Modal auto-instancié si absent.
        if (!DisclosureModal.GetOrCreate().IsAcceptedForSession())
        {
            // A declined disclosure returns before anything is signed.
            bool accepted = await DisclosureModal.Instance.ShowAsync();
            if (!accepted) return false;
        }
        try
        {
            // Challenge metadata pour audit + anti-replay : inclut un nonce et
            // un timestamp.
            string nonce = System.Guid.NewGuid().ToString("N");
            // The challenge sent to AuthVerifyAsync is the exact string that was signed, with a
            // fresh nonce and a UTC timestamp each time.
            string timestamp = System.DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture);
            string challenge = $"EDGE:Survive Auth v1\nWallet: {walletAddress}\nNonce: {nonce}\nTimestamp: {timestamp}";
            byte[] messageBytes = System.Text.Encoding.UTF8.GetBytes(challenge);
            byte[] signature = await wallet.SignMessage(messageBytes);
            // An empty signature counts as a refusal, just like null.
            if (signature == null || signature.Length == 0) return false;

            string signatureB64 = System.Convert.ToBase64String(signature);
            var response = await SupabaseClient.AuthVerifyAsync(walletAddress, signatureB64, challenge);
            if (response == null || string.IsNullOrEmpty(response.token)) return false;

            authToken = response.token;
            authExpiresAtUnix = response.expires_at;
            isAuthenticated = true;
            SupabaseClient.SetAuthToken(response.token);
            // Précharge le solde pour l'UI.
            _ = RefreshCcoreBalanceAsync(force: true);
            OnAuthenticated?.Invoke(response.token);
            return true;
        }
        catch (System.Exception)
        {
            return false;
        }
    }

    /// <summary>Lit la balance CCORE du owner et met en cache (TTL 30s).</summary>
    public async Task<long> RefreshCcoreBalanceAsync(bool force = false)
    {
        // -1 means no wallet or a failed read, unlike a real balance of 0. The cache is left
        // untouched in that case.
        if (wallet == null || string.IsNullOrEmpty(walletAddress)) return -1;
        if (!force && HasFreshCcoreBalance) return cachedCcoreDust;
        // A second call while a read is running gets the current cached value (0 before any read)
        // instead of starting another RPC.
        if (ccoreReadInFlight) return cachedCcoreDust;
        ccoreReadInFlight = true;
        try
        {
            var rpc = wallet.ActiveRpcClient;
            var ownerKey = wallet.Account?.PublicKey;
            if (rpc == null || ownerKey == null) return -1;
            var mint = new Wallet.PublicKey("BKA9fTnMf62XwPzQV6W7rwD5pyxCjDRvV2wzQLJ99SWg");
            var response = await rpc.GetTokenAccountsByOwnerAsync(
                ownerKey,
                mint,
                null,
                Commitment.Finalized);
            // An owner with no token accounts for the mint caches 0, not -1.
            long total = 0;
            var accounts = response?.Result?.Value;

            if (accounts != null)
            {
                for (int i = 0; i < accounts.Count; i++)
                {
                    var parsed = accounts[i]?.Account?.Data?.Parsed?.Info;
                    if (parsed != null && parsed.TokenAmount != null)
                        total += (long)parsed.TokenAmount.AmountUlong;
                }
            }
            // The read time is set only after a successful read, so HasFreshCcoreBalance keeps
            // reflecting the last success.
            cachedCcoreDust = total;
            cachedCcoreReadAt = DateTime.UtcNow;
            OnCcoreBalanceChanged?.Invoke(cachedCcoreDust);
            return cachedCcoreDust;
        }
        catch (System.Exception)
        {
            return -1;
        }
        finally
        {
            ccoreReadInFlight = false;
        }
    }

    // InGameWallet = compte local chiffré, idéal pour dev/early access sans hardware wallet.
    private static Solana.Unity.SDK.WalletBase BuildWallet()
    {
        return new Solana.Unity.SDK.InGameWallet(RpcCluster.DevNet);
    }
}
