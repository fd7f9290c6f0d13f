using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keyed pause: the game is paused (Time.timeScale 0) while any key is held, and runs at scale 1
/// when none is. Pushing a held key again or popping an absent one changes nothing.
/// </summary>
// Ahead of GameManager (-1000), which pushes "boot" in its Awake, in case the scene holds a PauseManager.
[DefaultExecutionOrder(-2000)]
public class PauseManager : MonoBehaviour
{
    public static PauseManager Instance { get; private set; }

    /// <summary>Raised synchronously, inside the push or pop, whenever the paused state flips.</summary>
    public event Action<bool> OnPauseChanged;

    private readonly HashSet<string> keys = new HashSet<string>();

    public bool IsPaused => keys.Count > 0;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            // A fresh manager holds no keys, so a pause left by a previous scene must not linger.
            Time.timeScale = 1f;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    public void PushPause(string key)
    {
        bool wasPaused = IsPaused;
        keys.Add(key);
        if (!wasPaused) Apply();
    }

    public void PopPause(string key)
    {
        if (keys.Remove(key) && !IsPaused) Apply();
    }

    /// <summary>Drops every key at once.</summary>
    public void ForceUnpause()
    {
        if (!IsPaused) return;
        keys.Clear();
        Apply();
    }

    private void Apply()
    {
        Time.timeScale = IsPaused ? 0f : 1f;
        OnPauseChanged?.Invoke(IsPaused);
    }
}
