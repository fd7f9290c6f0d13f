using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.UI;
using Xunit;

public class HubTests
{
    /// <summary>
    /// The player starts with three points, and two plus clicks and one minus click on STR leave
    /// one point pending. APPLY then spends it, so STR goes from 0 to 1 and unspent points from 3
    /// to 2. The test checks this locally, in the server's player state and in the progression read
    /// back.
    /// </summary>
    [Fact]
    public void StatsPlusAndMinusThenApplyRaiseStrLocallyAndOnTheServer()
    {
        using var server = Play.StartServer();
        var player = Play.SignIn(server, p => p.UnspentPoints = 3);
        // Sign-in only returns once stats are pulled, but the points are polled again so the menu
        // opens on the server's three.
        Assert.True(Play.Until(() => PlayerStats.Instance.unspentStatPoints == 3));

        Play.Click("CHARACTER");
        Play.Click("+", "CPlus_STR");
        Play.Click("+", "CPlus_STR");
        Play.Click("-", "CMinus_STR");
        Assert.Equal(1, PlayerStats.Instance.GetPendingStat(StatType.STR));
        Play.Click("APPLY");

        Assert.Equal(1, PlayerStats.Instance.permanentSTR);
        Assert.Equal(2, PlayerStats.Instance.unspentStatPoints);
        // The server's copy changes only when the client's request lands, so it is polled with
        // Until instead of asserted at once.
        Assert.True(Play.Until(() => player.Str == 1));
        var progression = Play.Run(SupabaseClient.GetProgressionAsync());
        Assert.Equal(1, progression.permanent_str);
        Assert.Equal(2, progression.unspent_points);
        // Any logged line starting with Exception fails the test even when every assertion above
        // held.
        Assert.DoesNotContain(Play.Log, l => l.StartsWith("Exception"));
    }

    /// <summary>
    /// No server runs here, so after APPLY the STR of 1 and the zero unspent points can only come
    /// back from the data folder Boot gave this test.
    /// </summary>
    [Fact]
    public void AppliedStatPointsAreKeptAcrossAReload()
    {
        Play.Boot();
        Play.Click("PLAY OFFLINE");
        PlayerStats.Instance.AwardStatPoints(1);
        Play.Click("CHARACTER");
        Play.Click("+", "CPlus_STR");
        Play.Click("APPLY");

        // Loading scene 0 directly, without Boot, keeps the same data folder and world, so what
        // comes back is what APPLY wrote.
        UnityEngine.SceneManagement.SceneManager.LoadScene(0);
        EngineLoop.Step(3);
        Play.Click("PLAY OFFLINE");

        Assert.Equal(1, PlayerStats.Instance.permanentSTR);
        Assert.Equal(0, PlayerStats.Instance.unspentStatPoints);
    }

    /// <summary>
    /// A 40-pixel horizontal drag must turn the preview model by -20 degrees of yaw, half a degree
    /// per pixel and against the drag's direction. Mathf.Repeat wraps the expected angle into 0 to
    /// 360, the range localEulerAngles reports, so a start of 10 expects 350.
    /// </summary>
    [Fact]
    public void DraggingThePreviewTurnsTheModel()
    {
        Play.Boot();
        Play.Click("PLAY OFFLINE");
        Play.Click("CHARACTER");
        Transform model = GameObject.Find("PreviewModel").transform;
        float before = model.localEulerAngles.y;

        var drag = GameObject.Find("CharModelDisplay").GetComponent<CharacterPreviewDragHandler>();
        // The handler is called directly, not through a raycast, so only its own OnDrag logic is
        // exercised.
        drag.OnDrag(new PointerEventData(EventSystem.current) { delta = new Vector2(40f, 0f) });
        EngineLoop.Step(1);

        Assert.Equal(Mathf.Repeat(before - 20f, 360f), model.localEulerAngles.y, 2);
    }

    /// <summary>
    /// A potion goes into bag slot 0 by EQUIP, comes back out by the slot's × button, and goes in
    /// again by drag-and-drop. Each move takes the unit out of the inventory count or puts it back.
    /// </summary>
    [Fact]
    public void InventoryEquipsAPotionIntoTheBagByEquipAndByDragAndDrop()
    {
        Play.Boot();
        Play.Click("PLAY OFFLINE");
        var inv = InventoryManager.Instance;
        inv.AddToInventory(ShopItemType.HealthPotion, 1);
        inv.AddToInventory(ShopItemType.StarterBag, 1);
        Play.Click("CHARACTER");
        Play.Click("INVENTORY");

        // The arrow is part of the potion row's button label; the row name keeps the match to the
        // potion's row.
        Play.Click("EQUIP →", "InvRow_HealthPotion");
        // With stacks above one, EQUIP asks how many first.
        if (Play.Buttons("CONFIRM").Length == 1) Play.Click("CONFIRM");
        Assert.Equal(ShopItemType.HealthPotion, inv.GetBagSlotType(0));
        Assert.Equal(0, inv.GetInventoryCount(ShopItemType.HealthPotion));

        // The × on slot 0 empties the slot and returns the potion, putting the count back to 1 for
        // the drag below.
        Play.Click("×", "BagSlot_0");
        Assert.Equal(ShopItemType.Empty, inv.GetBagSlotType(0));
        Assert.Equal(1, inv.GetInventoryCount(ShopItemType.HealthPotion));

        Drag("InvRow_HealthPotion", "BagSlot_0");
        Assert.Equal(ShopItemType.HealthPotion, inv.GetBagSlotType(0));
        Assert.Equal(1, inv.GetBagSlotCount(0));
        Assert.Equal(0, inv.GetInventoryCount(ShopItemType.HealthPotion));

        // Equipping the bag already equipped changes nothing: the potion stays and so does the spare bag.
        Play.Click("EQUIP", "InvRow_StarterBag");
        Assert.Equal(ShopItemType.HealthPotion, inv.GetBagSlotType(0));
        Assert.Equal(1, inv.GetInventoryCount(ShopItemType.StarterBag));
        Assert.DoesNotContain(Play.Log, l => l.StartsWith("Exception"));
    }

    /// <summary>
    /// Dropping the potion on a stored BagTier2 row puts it in that bag's slot 0. VIEW opens a
    /// popup titled with the tier and its slot count, and the P button on popup slot 0 empties that
    /// slot and returns the potion to the inventory.
    /// </summary>
    [Fact]
    public void InventoryStashesAPotionInAStoredBagAndItsViewTakesItBack()
    {
        Play.Boot();
        Play.Click("PLAY OFFLINE");
        var inv = InventoryManager.Instance;
        inv.AddToInventory(ShopItemType.HealthPotion, 1);
        inv.AddToInventory(ShopItemType.BagTier2, 1);
        Play.Click("CHARACTER");
        Play.Click("INVENTORY");

        Drag("InvRow_HealthPotion", "InvRow_BagTier2");
        Assert.Equal(ShopItemType.HealthPotion, inv.GetBagTierSlotType(ShopItemType.BagTier2, 0));
        Assert.Equal(0, inv.GetInventoryCount(ShopItemType.HealthPotion));

        Play.Click("VIEW", "InvRow_BagTier2");
        Assert.Equal("Bag Tier II (2 slots) — Contents", GameObject.Find("BagPopupTitle").GetComponent<Text>().text);
        Play.Click("P", "BagPopupSlot_0");
        Assert.Equal(ShopItemType.Empty, inv.GetBagTierSlotType(ShopItemType.BagTier2, 0));
        Assert.Equal(1, inv.GetInventoryCount(ShopItemType.HealthPotion));
    }

    /// <summary>
    /// Dropping on the bin alone destroys nothing, so the count stays 2. Only the DESTROY
    /// confirmation removes a unit, and then just one of the two.
    /// </summary>
    [Fact]
    public void InventoryDestroysOneItemThroughTheBin()
    {
        Play.Boot();
        Play.Click("PLAY OFFLINE");
        var inv = InventoryManager.Instance;
        inv.AddToInventory(ShopItemType.HealthPotion, 2);
        Play.Click("CHARACTER");
        Play.Click("INVENTORY");

        Drag("InvRow_HealthPotion", "DestroyBin");
        Assert.Equal(2, inv.GetInventoryCount(ShopItemType.HealthPotion));
        Play.Click("DESTROY");

        Assert.Equal(1, inv.GetInventoryCount(ShopItemType.HealthPotion));
    }

    /// <summary>
    /// Dragging Orby onto the pet slot fills the slot, takes Orby out of the inventory and sets the
    /// slot's label to ORBY.
    /// </summary>
    [Fact]
    public void InventoryEquipsOrbyToThePetSlot()
    {
        Play.Boot();
        Play.Click("PLAY OFFLINE");
        var inv = InventoryManager.Instance;
        inv.AddToInventory(ShopItemType.Orby, 1);
        Play.Click("CHARACTER");
        Play.Click("INVENTORY");

        Drag("InvRow_Orby", "PetSlot");

        Assert.Equal(ShopItemType.Orby, inv.GetPetSlot());
        Assert.Equal(0, inv.GetInventoryCount(ShopItemType.Orby));
        Assert.Equal("ORBY", GameObject.Find("PetSlot_Label").GetComponent<Text>().text);
    }

    /// <summary>
    /// With 1000 MC on the server, buying the first shop card with MC leaves 500, so the test
    /// expects that card to cost 500 MC. The server's inventory then records one health_potion with
    /// mc tender.
    /// </summary>
    [Fact]
    public void ShopBuysAHealthPotionWithMc()
    {
        using var server = Play.StartServer();
        Play.SignIn(server, p => p.McBalance = 1000);
        // Until waits for the hub to show the server's balance before the shop is opened.
        Assert.True(Play.Until(() => MetaProgression.Instance.permanentCores == 1000));

        Play.Click("ADVENTURER'S GUILD");
        Play.Click("SHOP");
        Play.Click("MC", "ShopCard_0");

        Assert.True(Play.Until(() => InventoryManager.Instance.GetInventoryCount(ShopItemType.HealthPotion) == 1));
        var progression = Play.Run(SupabaseClient.GetProgressionAsync());
        Assert.Equal(500, progression.total_mc_balance);
        Assert.Contains(progression.inventory, e => e.item == "health_potion" && e.tender == "mc" && e.count == 1);
        Assert.DoesNotContain(Play.Log, l => l.StartsWith("Exception"));
    }

    /// <summary>
    /// The hub shows 500 MC, but the server's balance is cut to 100 before the purchase. The client
    /// still lets the click through and the server refuses. No potion is added, and the server
    /// keeps its 100 MC and an empty inventory.
    /// </summary>
    [Fact]
    public void ShopRefusesWhenTheServerHoldsTooLittleMcWithTheClientsMessage()
    {
        using var server = Play.StartServer();
        var player = Play.SignIn(server, p => p.McBalance = 500);
        Assert.True(Play.Until(() => MetaProgression.Instance.permanentCores == 500));
        Play.Click("ADVENTURER'S GUILD");
        Play.Click("SHOP");
        // The balance was spent elsewhere after the hub last pulled it.
        player.McBalance = 100;

        Play.Click("MC", "ShopCard_0");

        // The refusal's reason lands in the inventory's message line even though the shop is on
        // screen; InventoryMessage searches inactive objects for that reason.
        Assert.True(Play.Until(() => InventoryMessage() == "Failed: insufficient_mc"));
        Assert.Equal(0, InventoryManager.Instance.GetInventoryCount(ShopItemType.HealthPotion));
        var progression = Play.Run(SupabaseClient.GetProgressionAsync());
        Assert.Equal(100, progression.total_mc_balance);
        Assert.Empty(progression.inventory);
    }

    /// <summary>
    /// Two MC-bought potions come from the server, and selling one needs SELL and then CONFIRM in
    /// the modal. Afterwards the count is 1 on the client, in the row's x1 label and on the server.
    /// The MC balance goes from 0 to 200 on both sides, so one unit sells for 200.
    /// </summary>
    [Fact]
    public void SellSellsOneUnitForTheRowsMcPrice()
    {
        using var server = Play.StartServer();
        Play.SignIn(server, p => p.McItems["health_potion"] = 2);
        var inv = InventoryManager.Instance;
        Assert.True(Play.Until(() => inv.GetInventoryCount(ShopItemType.HealthPotion) == 2));
        Play.Click("CHARACTER");
        Play.Click("INVENTORY");

        Play.Click("SELL", "InvRow_HealthPotion");
        Play.Click("CONFIRM", "SellConfirmModal");

        Assert.True(Play.Until(() => inv.GetInventoryCount(ShopItemType.HealthPotion) == 1));
        var progression = Play.Run(SupabaseClient.GetProgressionAsync());
        Assert.Equal(200, progression.total_mc_balance);
        Assert.Contains(progression.inventory, e => e.item == "health_potion" && e.tender == "mc" && e.count == 1);
        Assert.Equal(200, MetaProgression.Instance.permanentCores);
        Assert.Equal("x1", GameObject.Find("InvCount_HealthPotion").GetComponent<Text>().text);
        Assert.DoesNotContain(Play.Log, l => l.StartsWith("Exception"));
    }

    /// <summary>
    /// A potion the server records as bought with CC sells for CC: the server's paid CC total
    /// reaches 0.16 and MC stays 0. A HiPotion added only on the client has no server record, so
    /// its sale is refused with item_not_owned and the local count stays 1.
    /// </summary>
    [Fact]
    public void SellPaysCcForAUnitBoughtWithCcAndKeepsAUnitTheServerRefuses()
    {
        using var server = Play.StartServer();
        Play.SignIn(server, p => p.CcItems["health_potion"] = 1);
        var inv = InventoryManager.Instance;
        Assert.True(Play.Until(() => inv.GetInventoryCount(ShopItemType.HealthPotion) == 1));
        // Picked up in a run, so the server has no record of it.
        inv.AddToInventory(ShopItemType.HiPotion, 1);
        Play.Click("CHARACTER");
        Play.Click("INVENTORY");

        Play.Click("SELL", "InvRow_HealthPotion");
        Play.Click("CONFIRM", "SellConfirmModal");
        Assert.True(Play.Until(() => inv.GetInventoryCount(ShopItemType.HealthPotion) == 0));
        var progression = Play.Run(SupabaseClient.GetProgressionAsync());
        Assert.Equal(0.16f, progression.total_ccore_paid, 4);
        Assert.Equal(0, progression.total_mc_balance);

        Play.Click("SELL", "InvRow_HiPotion");
        Play.Click("CONFIRM", "SellConfirmModal");
        Assert.True(Play.Until(() => InventoryMessage() == "Failed: item_not_owned"));
        Assert.Equal(1, inv.GetInventoryCount(ShopItemType.HiPotion));
    }

    /// <summary>
    /// The server holds Str 2 and Vit 1. Picking the fourth shop card with MC opens the stat gem
    /// overlay, and holding the gamepad's south button for 3.5 simulated seconds resets both stats
    /// to 0. It refunds 2 + 1 = 3 unspent points, locally and on the server.
    /// </summary>
    [Fact]
    public void HoldingTheStatGemResetsTheStats()
    {
        using var server = Play.StartServer();
        Play.SignIn(server, p => { p.Str = 2; p.Vit = 1; });
        Assert.True(Play.Until(() => PlayerStats.Instance.permanentSTR == 2));
        Play.Click("ADVENTURER'S GUILD");
        Play.Click("SHOP");
        Play.Click("MC", "ShopCard_3");
        // Exactly one CANCEL under StatGemOverlay shows the overlay is open before the hold
        // begins.
        Assert.Single(Play.Buttons("CANCEL", "StatGemOverlay"));

        // No release follows the press, so the button stays down for the whole 3.5 seconds
        // RunSeconds advances.
        Gamepad.Connect().Press(GamepadButton.South);
        EngineLoop.RunSeconds(3.5f);

        Assert.True(Play.Until(() => PlayerStats.Instance.unspentStatPoints == 3));
        Assert.Equal(0, PlayerStats.Instance.permanentSTR);
        Assert.Equal(0, PlayerStats.Instance.permanentVIT);
        var progression = Play.Run(SupabaseClient.GetProgressionAsync());
        Assert.Equal(0, progression.permanent_str);
        Assert.Equal(3, progression.unspent_points);
        Assert.DoesNotContain(Play.Log, l => l.StartsWith("Exception"));
    }

    /// <summary>
    /// 100 CC, stored on the server in dust units, buys the YBOT skin from UNLOCKS. The purchase
    /// equips YBOT, adds ybot to the owned skins and records 100 CC spent. Reopening UNLOCKS shows
    /// YBOT equipped, and tapping an owned skin's button switches the current skin each way, with
    /// the labels following.
    /// </summary>
    [Fact]
    public void StoreBuysTheSkinWithCcAndUnlocksEquipsASkin()
    {
        using var server = Play.StartServer();
        Play.SignIn(server, p => p.CcPaidDust = 100 * GameServer.Catalogue.DustPerCc);
        Assert.True(Play.Until(() => QuestSystem.Instance.LocalCCBalanceDust == 100 * GameServer.Catalogue.DustPerCc));
        Assert.Equal("guardian", CharacterSkinManager.Instance.CurrentSkin.id);

        Play.Click("CHARACTER");
        Play.Click("UNLOCKS");
        // These labels span two lines; Plain strips only hair spaces and outer spaces, so the
        // newline is part of the text matched.
        Play.Click("YBOT\n100 CC");
        Play.Click("BUY", "BuyBtn");

        Assert.True(Play.Until(() => CharacterSkinManager.Instance.CurrentSkin.id == "ybot"));
        var progression = Play.Run(SupabaseClient.GetProgressionAsync());
        Assert.Contains("ybot", progression.owned_skins);
        Assert.Equal(100f, progression.total_ccore_spent);

        Play.Click("◀  BACK");
        Play.Click("CHARACTER");
        Play.Click("UNLOCKS");
        Assert.Single(Play.Buttons("YBOT\n✓ EQUIPPED"));
        Play.Click("GUARDIAN\n✓ OWNED — TAP TO EQUIP");
        Assert.Equal("guardian", CharacterSkinManager.Instance.CurrentSkin.id);
        Assert.Single(Play.Buttons("GUARDIAN\n✓ EQUIPPED"));
        Play.Click("YBOT\n✓ OWNED — TAP TO EQUIP");
        Assert.Equal("ybot", CharacterSkinManager.Instance.CurrentSkin.id);
        Assert.DoesNotContain(Play.Log, l => l.StartsWith("Exception"));
    }

    /// <summary>
    /// Clicking each of the seven tabs in turn must show text not seen on any earlier tab. The
    /// fifth tab, BOSSES, must open with the boss interval sentence.
    /// </summary>
    [Fact]
    public void HowToPlayShowsItsSevenTabs()
    {
        Play.Boot();
        Play.Click("PLAY OFFLINE");
        Play.Click("HOW TO PLAY");
        Text content = GameObject.Find("HTPText").GetComponent<Text>();

        var shown = new List<string>();
        foreach (string tab in new[] { "CONTROLS", "THE GUARDIAN", "COMBAT", "LEVEL UP", "BOSSES", "EXTRACT SMART", "ECONOMY" })
        {
            Play.Click(tab);
            // The same Text component is read each time, so its current string is stored in the
            // list before the next click replaces it.
            Assert.DoesNotContain(content.text, shown);
            shown.Add(content.text);
        }
        Assert.StartsWith("A boss appears every 5 waves.", shown[4]);
    }

    /// <summary>
    /// After signing in, DISCONNECT WALLET must bring back the title screen: one CONNECT WALLET
    /// button and no FRESH RUN. The wallet connection and the auth token must both be cleared.
    /// </summary>
    [Fact]
    public void DisconnectWalletReloadsTheSceneToTheTitle()
    {
        using var server = Play.StartServer();
        Play.SignIn(server, p => { });

        Play.Click("DISCONNECT WALLET");

        // This is polled because the return to the title is not done within the three frames Click
        // runs.
        Assert.True(Play.Until(() => Play.Buttons("CONNECT WALLET").Length == 1));
        Assert.Empty(Play.Buttons("FRESH RUN"));
        Assert.False(WalletManager.Instance.IsConnected);
        Assert.False(SupabaseClient.HasAuthToken);
        Assert.DoesNotContain(Play.Log, l => l.StartsWith("Exception"));
    }

    /// <summary>Drags from one object and drops on another, as the event system delivers it.</summary>
    static void Drag(string from, string to)
    {
        GameObject source = GameObject.Find(from);
        GameObject target = GameObject.Find(to);
        var data = new PointerEventData(EventSystem.current) { position = Vector2.zero };
        // The calls follow the event system's order: begin on the source, drag on the source, drop
        // on the target, then end on the source. Every handler component on each object is called.
        foreach (var h in source.GetComponents<IBeginDragHandler>()) h.OnBeginDrag(data);
        // The target is set as the hovered object after OnBeginDrag and before OnDrag and OnDrop,
        // so those handlers see the target under the pointer.
        data.pointerCurrentRaycast = new RaycastResult { gameObject = target };
        foreach (var h in source.GetComponents<IDragHandler>()) h.OnDrag(data);
        foreach (var h in target.GetComponents<IDropHandler>()) h.OnDrop(data);
        foreach (var h in source.GetComponents<IEndDragHandler>()) h.OnEndDrag(data);
        // Three frames let the inventory update before the caller asserts.
        EngineLoop.Step(3);
    }

    /// <summary>The inventory's message line, which the shop also writes its refusals to.</summary>
    static string InventoryMessage()
        => UnityEngine.Object.FindObjectsByType<Text>(FindObjectsInactive.Include, FindObjectsSortMode.None)
            .Single(t => t.name == "InvEmpty").text;
}
