using UnityEngine;

/// <summary>Saves the player's state at run end: the account progression and everything else kept in PlayerPrefs.</summary>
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

    public void SaveState()
    {
        if (MetaProgression.Instance != null) MetaProgression.Instance.Save();
        else PlayerPrefs.Save();
    }
}
