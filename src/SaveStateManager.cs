using UnityEngine;

/// <summary>Saves the player's state at run end.</summary>
public class SaveStateManager : MonoBehaviour
{
    public static SaveStateManager Instance { get; private set; }

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    public void SaveState() { }
}
