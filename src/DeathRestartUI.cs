using UnityEngine;

/// <summary>The restart screen after a death.</summary>
public class DeathRestartUI : MonoBehaviour
{
    public static DeathRestartUI Instance { get; private set; }

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    public void Hide() { }
}
