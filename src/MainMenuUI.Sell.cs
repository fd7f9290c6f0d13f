using System;
using UnityEngine;

public partial class MainMenuUI : MonoBehaviour
{
    /// <summary>
    /// Sells one unit of the item back to the shop. A unit bought with MC sells for the row's MC
    /// price; one bought only with CC sells for that price in CC. The server's answer is applied
    /// only when it accepts the sale.
    /// </summary>
    private async void OnSellClicked(ShopItemType type)
    {
        InventoryManager inv = InventoryManager.Instance;
        if (inv == null || inv.GetInventoryCount(type) <= 0) return;
        if (WalletManager.Instance == null || !WalletManager.Instance.IsAuthenticated) return;

        ShopItem item = Array.Find(shopInventory, s => s.type == type);
        string serverKey = MapShopItemToServerKey(type);
        if (item == null || string.IsNullOrEmpty(serverKey)) return;

        bool isCc = inv.GetTenderCount(type, "mc") <= 0 && inv.GetTenderCount(type, "cc") > 0;
        int sellPrice = GameBalanceConfig.Instance != null ? GameBalanceConfig.Instance.potionSellPrice : 200;
        float sellAmount = isCc ? sellPrice * CC_PER_MC : sellPrice;
        if (!await ConfirmSellBackAsync(item, sellAmount, isCc)) return;

        if (isCc) txBar?.Begin();
        SupabaseClient.SellItemResult result = null;
        try
        {
            result = await SupabaseClient.SellItemAsync(serverKey, isCc ? "CC" : "MC", Guid.NewGuid().ToString());
        }
        catch (Exception) { }
        if (result == null || !result.ok)
        {
            string reason = result == null ? "server unavailable" : SpendMcReasonToText(result.reason_code);
            if (isCc) txBar?.Fail(reason);
            ShowInventoryMessage(reason, new Color(0.9f, 0.5f, 0.5f));
            SFXManager.Instance?.Play(SFXType.UIError, 0.5f);
            return;
        }

        // The tender count keeps the inventory total at MC + CC units, as a purchase does.
        inv.AdjustTenderCount(type, isCc ? "cc" : "mc", -1);
        if (isCc)
        {
            txBar?.Complete($"Sold {item.name}", result.explorer_url);
            KickServerRefreshIfAuthed();
        }
        else if (MetaProgression.Instance != null)
        {
            MetaProgression.Instance.permanentCores = result.new_mc_balance;
        }
        SFXManager.Instance?.Play(SFXType.UIConfirm, 0.6f);
        RefreshInventoryView();
    }
}
