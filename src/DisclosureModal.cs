/*
 * Keeps one modal alive across scene loads. It records whether the player accepted the wallet
 * notice this session. ShowAsync builds the overlay the first time it is needed, shows it and
 * hands back a task. One of the two buttons then calls Answer, which stores the choice, hides the
 * overlay and completes that task. Callers can read IsAcceptedForSession to skip asking again.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shown before the wallet signs in: what the wallet is used for. Accepting is remembered for the
/// session (the modal outlives scene reloads); declining stops the sign-in and asks again next time.
/// </summary>
public class DisclosureModal : MonoBehaviour
{
    public static DisclosureModal Instance { get; private set; }

    private bool acceptedForSession;
    private GameObject canvasObj;
    private TaskCompletionSource<bool> pending;

    private void Awake()
    {
        // A second copy destroys its own object, so the surviving instance is the one that holds
        // the session's answer.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    public static DisclosureModal GetOrCreate()
    {
        // AddComponent runs Awake at once, which sets Instance, so the return below is the new
        // modal.
        if (Instance == null) new GameObject("DisclosureModal").AddComponent<DisclosureModal>();
        return Instance;
    }

    public bool IsAcceptedForSession() => acceptedForSession;

    /// <summary>Completes with true when the player accepts, false when they decline.</summary>
    public Task<bool> ShowAsync()
    {
        // A call while the modal is already open gets the same task, so every waiting caller
        // receives the one answer.
        if (pending != null) return pending.Task;
        pending = new TaskCompletionSource<bool>();
        // The canvas is built on the first show and only toggled after that.
        if (canvasObj == null) Build();
        canvasObj.SetActive(true);
        return pending.Task;
    }

    private void Build()
    {
        // Parented to the modal, so the canvas survives scene loads along with it.
        canvasObj = UITheme.MakeOverlayCanvas("DisclosureCanvas", transform, 1000).gameObject;
        Transform panel = UITheme.MakePanel(canvasObj.transform, "DisclosurePanel").transform;

        Text title = UITheme.MakeText(panel, "Title", "YOUR GAME WALLET", 44, TextAnchor.MiddleCenter, UITheme.TextPrimary, true);
        title.rectTransform.anchorMin = new Vector2(0.1f, 0.70f);
        title.rectTransform.anchorMax = new Vector2(0.9f, 0.80f);
        Text body = UITheme.MakeText(panel, "Body",
            "This game keeps a wallet on this device. It signs a sign-in message so the server knows your runs, " +
            "and it holds the CC the guild pays you. Signing in never moves funds.",
            24, TextAnchor.MiddleCenter, UITheme.TextSecondary);
        body.rectTransform.anchorMin = new Vector2(0.15f, 0.45f);
        body.rectTransform.anchorMax = new Vector2(0.85f, 0.68f);

        UITheme.MakeButton("AcceptBtn", panel, new Vector2(0.52f, 0.28f), new Vector2(0.72f, 0.36f),
            "ACCEPT", UITheme.AccentEmerald, () => Answer(true), null, 28);
        UITheme.MakeButton("DeclineBtn", panel, new Vector2(0.28f, 0.28f), new Vector2(0.48f, 0.36f),
            "DECLINE", UITheme.BgCard, () => Answer(false), null, 28);
    }

    private void Answer(bool accepted)
    {
        // Declining also clears an earlier acceptance, so the next sign-in asks again.
        acceptedForSession = accepted;
        canvasObj.SetActive(false);
        // The pending task is cleared before it is completed, so a continuation that calls
        // ShowAsync again opens a fresh prompt instead of getting this finished task.
        TaskCompletionSource<bool> tcs = pending;
        pending = null;
        tcs?.TrySetResult(accepted);
    }
}
