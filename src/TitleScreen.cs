using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The first screen: the title and the two ways in that WalletManager offers — connect the in-game
/// wallet (then sign in), or play offline. Either dismisses it; TitleScreenNotifier passes that on.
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
        canvasObj = new GameObject("TitleCanvas", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
        canvasObj.transform.SetParent(transform, false);
        Canvas canvas = canvasObj.GetComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = 200;

        Image bg = new GameObject("Background", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
        bg.transform.SetParent(canvasObj.transform, false);
        Stretch(bg.rectTransform);
        bg.color = UITheme.BgPanel;

        Text title = UITheme.MakeText(canvasObj.transform, "Title", "TREE GUARDIAN", 72, TextAnchor.MiddleCenter, Color.white, true, FontStyle.Bold);
        Place(title.rectTransform, 0.68f, 120f);
        statusText = UITheme.MakeText(canvasObj.transform, "Status", "", 24, TextAnchor.MiddleCenter, UITheme.TextSecondary, false, FontStyle.Normal);
        Place(statusText.rectTransform, 0.2f, 40f);

        MakeButton("CONNECT WALLET", 0.45f, UITheme.AccentPrimary, OnConnectClicked);
        MakeButton("PLAY OFFLINE", 0.33f, UITheme.BgCardLocked, OnPlayOfflineClicked);
    }

    private void MakeButton(string label, float anchorY, Color color, Action onClick)
    {
        GameObject go = new GameObject(label, typeof(RectTransform), typeof(Image), typeof(Button));
        go.transform.SetParent(canvasObj.transform, false);
        RectTransform rt = go.GetComponent<RectTransform>();
        Place(rt, anchorY, 80f);
        rt.sizeDelta = new Vector2(420f, 80f);
        go.GetComponent<Image>().color = color;
        go.GetComponent<Button>().onClick.AddListener(() => onClick());
        Text text = UITheme.MakeText(go.transform, "Label", label, 30, TextAnchor.MiddleCenter, Color.white, true, FontStyle.Bold);
        Stretch(text.rectTransform);
    }

    private static void Stretch(RectTransform rt)
    {
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;
    }

    private static void Place(RectTransform rt, float anchorY, float height)
    {
        rt.anchorMin = new Vector2(0.5f, anchorY);
        rt.anchorMax = new Vector2(0.5f, anchorY);
        rt.sizeDelta = new Vector2(1200f, height);
        rt.anchoredPosition = Vector2.zero;
    }

    private async void OnConnectClicked()
    {
        WalletManager wallet = WalletManager.Instance;
        if (busy || IsDismissed || wallet == null) return;
        busy = true;
        statusText.text = "Connecting wallet...";
        bool connected = await wallet.ConnectWalletAsync();
        if (connected)
        {
            statusText.text = "Signing in...";
            await wallet.AuthenticateAsync();
        }
        busy = false;
        if (!connected)
        {
            statusText.text = "Wallet connection failed. Try again or play offline.";
            return;
        }
        Dismiss();
    }

    private void OnPlayOfflineClicked()
    {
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
