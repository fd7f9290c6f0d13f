using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The pause menu shown during a run: Escape or the gamepad Start pauses through PauseManager and
/// offers RESUME and ABANDON RUN; pressing either key again resumes. Outside a run (title, hub,
/// run end, level-up) the game is already paused and the keys do nothing.
/// </summary>
public class PauseMenuUI : MonoBehaviour
{
    private const string PauseKey = "pauseMenu";

    private GameObject canvasObj;
    private bool isShowing;

    private void Start()
    {
        canvasObj = UITheme.MakeOverlayCanvas("PauseMenuCanvas", transform, 300).gameObject;
        Transform panel = UITheme.MakePanel(canvasObj.transform, "PausePanel").transform;

        Text title = UITheme.MakeText(panel, "Title", "PAUSED", 64, TextAnchor.MiddleCenter, UITheme.TextPrimary, true);
        title.rectTransform.anchorMin = new Vector2(0f, 0.62f);
        title.rectTransform.anchorMax = new Vector2(1f, 0.74f);

        UITheme.MakeButton("ResumeBtn", panel, new Vector2(0.38f, 0.46f), new Vector2(0.62f, 0.54f),
            "RESUME", UITheme.AccentPrimary, Resume, null, 30);
        UITheme.MakeButton("AbandonBtn", panel, new Vector2(0.38f, 0.34f), new Vector2(0.62f, 0.42f),
            "ABANDON RUN", UITheme.AccentRed, OnAbandonClicked, null, 30);

        canvasObj.SetActive(false);
    }

    private void Update()
    {
        GameInputManager input = GameInputManager.Instance;
        if (input == null || !input.PausePressed) return;

        if (isShowing)
        {
            Resume();
        }
        else if (GameManager.Instance != null && !GameManager.Instance.IsPaused())
        {
            // GameManager is unpaused only while a run is being played.
            Pause();
        }
    }

    private void Pause()
    {
        isShowing = true;
        PauseManager.Instance.PushPause(PauseKey);
        canvasObj.SetActive(true);
    }

    private void Resume()
    {
        isShowing = false;
        canvasObj.SetActive(false);
        PauseManager.Instance.PopPause(PauseKey);
    }

    private void OnAbandonClicked()
    {
        // AbandonRunAsDeath ignores calls while GameManager is paused, so the menu's own pause is
        // lifted first; the run end then pauses the game again.
        Resume();
        if (GameManager.Instance != null) GameManager.Instance.AbandonRunAsDeath();
    }
}
