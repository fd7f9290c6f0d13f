using System.Collections;
using UnityEngine;

/// <summary>The in-run HUD; also names each item's icon (abbreviation and colour) for the menus.</summary>
public class RunHUD : MonoBehaviour
{
    public static (string abbrev, Color color) GetItemIcon(ShopItemType type) => ("", Color.white);

    public void ShowCheckpointHint(int wave) { }

    public void HideCheckpointHint() { }

    public IEnumerator ResubscribeAll()
    {
        yield break;
    }
}
