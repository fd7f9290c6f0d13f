using UnityEngine;

/// <summary>On-screen banner announcing a rush wave.</summary>
public class RushWaveAnnouncement : MonoBehaviour
{
    public static void Trigger() { }
}
