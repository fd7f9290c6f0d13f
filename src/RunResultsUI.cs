using UnityEngine;

/// <summary>The run-end results popup, with the payout status of the run's submit.</summary>
public class RunResultsUI : MonoBehaviour
{
    public static RunResultsUI Instance { get; private set; }

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    public void Show(RunEndResult result, int wave, int kills, float timeAlive, int buildLevel) { }

    public void Hide() { }

    public void ApplyServerSegments(RunEndResult result) { }

    public void UpdatePayoutStatus(string status, bool isPending = true, string explorerUrl = null, string footnote = null) { }
}
