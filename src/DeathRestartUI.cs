using UnityEngine;

/// <summary>
/// The restart offered beside the results of a lost run: RESTART starts a new run at once from the
/// highest checkpoint (GameManager.ResetAndStartNewRun), without going through the hub.
/// </summary>
public class DeathRestartUI : MonoBehaviour
{
    public static DeathRestartUI Instance { get; private set; }

    private GameObject canvasObj;

    private void Awake()
    {
        Instance = this;
        canvasObj = UITheme.MakeOverlayCanvas("DeathRestartCanvas", transform, 1001).gameObject;
        UITheme.MakeButton("DeathRestartBtn", canvasObj.transform, new Vector2(0.70f, 0.12f), new Vector2(0.90f, 0.21f),
            "RESTART", UITheme.AccentRed, OnRestartClicked, null, 30);
        canvasObj.SetActive(false);
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    public void Show()
    {
        canvasObj.SetActive(true);
    }

    public void Hide()
    {
        canvasObj.SetActive(false);
    }

    private void OnRestartClicked()
    {
        Hide();
        if (GameManager.Instance != null) GameManager.Instance.ResetAndStartNewRun();
    }
}
