using System;
using UnityEngine;

/// <summary>Cores (the in-run currency) the player holds during a run.</summary>
public class ResourceManager : MonoBehaviour
{
    public static ResourceManager Instance { get; private set; }

    /// <summary>Raised with the new total whenever the core count changes.</summary>
    public event Action<int> OnCoresChanged;

    public int CurrentCores { get; private set; }

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    public void AddCores(int amount)
    {
        CurrentCores += amount;
        OnCoresChanged?.Invoke(CurrentCores);
    }

    public void ResetForNewRun()
    {
        CurrentCores = 0;
        OnCoresChanged?.Invoke(CurrentCores);
    }
}
