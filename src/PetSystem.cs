using UnityEngine;

/// <summary>The Orby companion: whether it is equipped, its level and XP, and its body in a run.</summary>
public class PetSystem : MonoBehaviour
{
    public static PetSystem Instance { get; private set; }

    public bool IsOrbyEquipped { get; private set; }
    public int OrbyLevel { get; private set; }
    public int OrbyXP { get; private set; }
    public int PreRunOrbyLevel { get; private set; }
    public int PreRunOrbyXP { get; private set; }
    public int RunXPGained { get; private set; }

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    public void SpawnOrby(Transform owner) { }

    public void DespawnOrby() { }

    public void CapturePreRunSnapshot() { }
}
