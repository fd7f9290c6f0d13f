using System;
using UnityEngine;

/// <summary>Network activity state for the on-screen status dot: last upload/download pulse and offline flag.</summary>
public static class NetworkIndicator
{
    public static bool IsOffline { get; private set; }
    /// <summary>Time.realtimeSinceStartup of the last request sent; negative before any.</summary>
    public static float LastUploadTime { get; private set; } = -1f;
    /// <summary>Time.realtimeSinceStartup of the last response received; negative before any.</summary>
    public static float LastDownloadTime { get; private set; } = -1f;

    /// <summary>Raised after any pulse or offline change.</summary>
    public static event Action Changed;

    public static void PulseUpload()
    {
        LastUploadTime = Time.realtimeSinceStartup;
        Changed?.Invoke();
    }

    public static void PulseDownload()
    {
        LastDownloadTime = Time.realtimeSinceStartup;
        Changed?.Invoke();
    }

    public static void SetOffline(bool offline)
    {
        if (IsOffline == offline) return;
        IsOffline = offline;
        Changed?.Invoke();
    }
}
