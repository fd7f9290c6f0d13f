using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Forced-update gate: when the server rejects the client version (HTTP 426), it records the
/// requirement and covers the screen with a panel whose only action opens the download page.
/// </summary>
public static class ClientVersionGate
{
    private static string MinVersion { get; set; }
    private static string DownloadUrl { get; set; }

    private static GameObject overlay;
    private static Text messageText;

    public static void TriggerForceUpdate(string minVersion, string downloadUrl)
    {
        MinVersion = minVersion;
        DownloadUrl = downloadUrl;

        // Concurrent rejected calls each trigger the gate; they share one panel.
        if (overlay == null) BuildOverlay();
        messageText.text = BuildMessage();
        overlay.SetActive(true);
    }

    private static string BuildMessage()
    {
        string current = string.IsNullOrEmpty(Application.version) ? "0.0.0" : Application.version;
        return string.IsNullOrEmpty(MinVersion)
            ? "This version (" + current + ") is no longer supported.\nPlease update to keep playing."
            : "Version " + MinVersion + " or newer is required (you have " + current + ").\nPlease update to keep playing.";
    }

    private static void BuildOverlay()
    {
        // Above every other overlay canvas (the hub menu sorts at 999).
        overlay = UITheme.MakeOverlayCanvas("ClientVersionGate", null, 32000).gameObject;

        GameObject panel = UITheme.MakePanel(overlay.transform, "ForceUpdatePanel");
        panel.GetComponent<Image>().color = new Color(UITheme.BgPanel.r, UITheme.BgPanel.g, UITheme.BgPanel.b, 1f);

        Text title = UITheme.MakeText(panel.transform, "Title", "UPDATE REQUIRED", 56,
            TextAnchor.MiddleCenter, UITheme.AccentGold, true);
        SetAnchors(title.rectTransform, new Vector2(0.1f, 0.62f), new Vector2(0.9f, 0.76f));

        messageText = UITheme.MakeText(panel.transform, "Message", "", 28,
            TextAnchor.MiddleCenter, UITheme.TextSecondary);
        SetAnchors(messageText.rectTransform, new Vector2(0.1f, 0.44f), new Vector2(0.9f, 0.60f));

        UITheme.MakeButton("UpdateButton", panel.transform, new Vector2(0.38f, 0.28f), new Vector2(0.62f, 0.38f),
            "UPDATE", UITheme.AccentPrimary, OpenDownloadPage, null, 32);
    }

    private static void OpenDownloadPage()
    {
        if (!string.IsNullOrEmpty(DownloadUrl)) Application.OpenURL(DownloadUrl);
    }

    private static void SetAnchors(RectTransform rt, Vector2 min, Vector2 max)
    {
        rt.anchorMin = min;
        rt.anchorMax = max;
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;
    }
}
