using UnityEngine;

/// <summary>Added by GameManager to the TitleScreen: tells GameManager when the title is dismissed.</summary>
public class TitleScreenNotifier : MonoBehaviour
{
    private TitleScreen titleScreen;

    private void Awake()
    {
        titleScreen = GetComponent<TitleScreen>();
        if (titleScreen != null) titleScreen.OnDismissed += Notify;
    }

    private void OnDestroy()
    {
        if (titleScreen != null) titleScreen.OnDismissed -= Notify;
    }

    private void Notify()
    {
        if (GameManager.Instance != null) GameManager.Instance.OnTitleScreenDismissed();
    }
}
