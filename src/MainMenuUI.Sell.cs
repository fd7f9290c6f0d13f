using UnityEngine;

public partial class MainMenuUI : MonoBehaviour
{
    /// <summary>Sells one unit of the item back to the shop.</summary>
    private void OnSellClicked(ShopItemType type) { }
}
