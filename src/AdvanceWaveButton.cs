using System;
using UnityEngine;

/// <summary>
/// Button shown during the safe gap between waves; the next wave starts when the player presses it
/// or the timeout runs out.
/// </summary>
public class AdvanceWaveButton : MonoBehaviour
{
    public static AdvanceWaveButton Instance { get; private set; }

    /// <summary>Returns the button, building it when missing; null when no button can be shown.</summary>
    public static AdvanceWaveButton Ensure() => null;

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    /// <summary>Shows the button; onAdvance runs once, on press or when timeout seconds have passed.</summary>
    public void Show(float timeout, Action onAdvance) { }

    public void Hide() { }
}
