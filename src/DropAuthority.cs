using UnityEngine;

/// <summary>
/// Decides the token drops a run earns. GameManager registers the active authority through
/// SetInstance; an authority already in the scene registers itself in Awake.
/// </summary>
public abstract class DropAuthority : MonoBehaviour
{
    public static DropAuthority Instance { get; private set; }

    public static void SetInstance(DropAuthority authority)
    {
        Instance = authority;
    }

    protected virtual void Awake()
    {
        if (Instance == null) Instance = this;
    }

    protected virtual void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    /// <summary>Rolls the token drop for a boss killed on the given wave; amount is 0 when nothing drops.</summary>
    public abstract bool RollTokenDropForBoss(int wave, out int amount);
}
