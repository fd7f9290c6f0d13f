using System.Threading.Tasks;
using UnityEngine;

/// <summary>Shown before the wallet signs in: what the wallet is used for; the player accepts or declines.</summary>
public class DisclosureModal : MonoBehaviour
{
    public static DisclosureModal Instance { get; private set; }

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    public static DisclosureModal GetOrCreate()
    {
        if (Instance == null) new GameObject("DisclosureModal").AddComponent<DisclosureModal>();
        return Instance;
    }

    public bool IsAcceptedForSession() => false;

    /// <summary>Completes with true when the player accepts.</summary>
    public Task<bool> ShowAsync() => Task.FromResult(false);
}
