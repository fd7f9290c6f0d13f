/*
 * Builds a title overlay with a status line and two buttons, then waits for one of two ways in.
 * Connect awaits the wallet connection and then sign-in, showing each step in the status text.
 * Either failure is reported there and the screen stays up for another try. Play offline switches
 * WalletManager to local mode when one exists and dismisses at once. Dismissing sets IsDismissed,
 * hides the canvas and raises OnDismissed; busy and IsDismissed keep a second click from starting
 * another attempt or dismissing twice.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The first screen: the two ways in that WalletManager offers — connect the in-game
/// wallet and sign in, or play offline. A completed sign-in or playing offline dismisses it;
/// TitleScreenNotifier passes that on.
/// </summary>
public class TitleScreen : MonoBehaviour
{
    public event Action OnDismissed;
    public bool IsDismissed { get; private set; }

    private GameObject canvasObj;
    private Text statusText;
    private bool busy;

    private void Start()
    {
        canvasObj = UITheme.MakeOverlayCanvas("TitleCanvas", transform, 200).gameObject;
        Transform panel = UITheme.MakePanel(canvasObj.transform, "TitlePanel").transform;

        statusText = UITheme.MakeText(panel, "Status", "", 24, TextAnchor.MiddleCenter, UITheme.TextSecondary);
        statusText.rectTransform.anchorMin = new Vector2(0f, 0.16f);
        statusText.rectTransform.anchorMax = new Vector2(1f, 0.22f);

        UITheme.MakeButton("ConnectWalletBtn", panel, new Vector2(0.35f, 0.42f), new Vector2(0.65f, 0.50f),
            "CONNECT WALLET", UITheme.AccentPrimary, OnConnectClicked, null, 30);
        UITheme.MakeButton("PlayOfflineBtn", panel, new Vector2(0.35f, 0.30f), new Vector2(0.65f, 0.38f),
            "PLAY OFFLINE", UITheme.BgCard, OnPlayOfflineClicked, null, 30);
    }

    private async void OnConnectClicked()
    {
        WalletManager wallet = WalletManager.Instance;
        // With no WalletManager the click returns without any status text.
        if (busy || IsDismissed || wallet == null) return;
        busy = true;
        statusText.text = "Connecting wallet...";
        bool connected = await wallet.ConnectWalletAsync();
        bool signedIn = false;
        if (connected)
        {
            statusText.text = "Signing in...";
            signedIn = await wallet.AuthenticateAsync();
        }
        // Cleared before the result checks, so after either failure message both buttons work
        // again for a retry.
        busy = false;
        if (!connected)
        {
            statusText.text = "Wallet connection failed. Try again or play offline.";
            return;
        }
        if (!signedIn)
        {
            statusText.text = "Sign-in did not complete. Try again or play offline.";
            return;
        }
        Dismiss();
    }

    private void OnPlayOfflineClicked()
    {
        // Refused while a connect attempt is still awaiting, so the two paths cannot both dismiss.
        if (busy || IsDismissed) return;
        if (WalletManager.Instance != null) WalletManager.Instance.EnterLocalMode();
        Dismiss();
    }

    private void Dismiss()
    {
        IsDismissed = true;
        canvasObj.SetActive(false);
        OnDismissed?.Invoke();
    }
}
