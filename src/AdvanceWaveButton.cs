using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Button shown during the safe gap between waves; the next wave starts when the player presses it
/// or the timeout runs out. It sits on the HUD canvas with the seconds left beside it.
/// </summary>
public class AdvanceWaveButton : MonoBehaviour
{
    public static AdvanceWaveButton Instance { get; private set; }

    private GameObject panel;
    private Text countdown;
    private Action pendingAdvance;
    private float remaining;

    /// <summary>Returns the button, building it when missing; null when no button can be shown.</summary>
    public static AdvanceWaveButton Ensure()
    {
        if (Instance != null) return Instance;
        GameObject go = new GameObject("AdvanceWaveButton");
        go.AddComponent<AdvanceWaveButton>();
        return Instance;
    }

    private void Awake()
    {
        Instance = this;
        Build();
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
        if (panel != null) Destroy(panel);
    }

    private void Build()
    {
        Canvas canvas = UIHelper.FindUICanvas("AdvanceWaveButton");
        panel = new GameObject("AdvanceWavePanel", typeof(RectTransform));
        panel.transform.SetParent(canvas.transform, false);
        RectTransform rt = panel.GetComponent<RectTransform>();
        rt.anchorMin = new Vector2(0.4f, 0.08f);
        rt.anchorMax = new Vector2(0.6f, 0.18f);
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;

        UITheme.MakeButton("AdvanceWave", panel.transform, new Vector2(0f, 0.35f), Vector2.one,
            "NEXT WAVE", UITheme.AccentEmerald, Advance, null, 30);
        countdown = UITheme.MakeText(panel.transform, "Countdown", "", 22, TextAnchor.MiddleCenter, UITheme.TextSecondary);
        countdown.rectTransform.anchorMax = new Vector2(1f, 0.35f);
        panel.SetActive(false);
    }

    /// <summary>Shows the button; onAdvance runs once, on press or when timeout seconds have passed.</summary>
    public void Show(float timeout, Action onAdvance)
    {
        pendingAdvance = onAdvance;
        remaining = timeout;
        UpdateCountdown();
        panel.SetActive(true);
    }

    public void Hide()
    {
        pendingAdvance = null;
        if (panel != null) panel.SetActive(false);
    }

    private void Update()
    {
        if (pendingAdvance == null) return;
        remaining -= Time.deltaTime;
        UpdateCountdown();
        if (remaining <= 0f) Advance();
    }

    private void Advance()
    {
        Action advance = pendingAdvance;
        Hide();
        advance?.Invoke();
    }

    private void UpdateCountdown()
    {
        if (countdown != null) countdown.text = $"Next wave in {Mathf.CeilToInt(Mathf.Max(0f, remaining))}s";
    }
}
