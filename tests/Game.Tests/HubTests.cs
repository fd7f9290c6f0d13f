using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.UI;
using Xunit;

public class HubTests
{
    [Fact]
    public void StatsPlusAndMinusThenApplyRaiseStrLocallyAndOnTheServer()
    {
        using var server = Play.StartServer();
        var player = SignInWith(server, p => p.UnspentPoints = 3);
        Assert.True(Play.Until(() => PlayerStats.Instance.unspentStatPoints == 3));

        Press("CHARACTER");
        Press("+", "CPlus_STR");
        Press("+", "CPlus_STR");
        Press("-", "CMinus_STR");
        Assert.Equal(1, PlayerStats.Instance.GetPendingStat(StatType.STR));
        Press("APPLY");

        Assert.Equal(1, PlayerStats.Instance.permanentSTR);
        Assert.Equal(2, PlayerStats.Instance.unspentStatPoints);
        Assert.True(Play.Until(() => player.Str == 1));
        var progression = Run(SupabaseClient.GetProgressionAsync());
        Assert.Equal(1, progression.permanent_str);
        Assert.Equal(2, progression.unspent_points);
        Assert.DoesNotContain(Play.Log, l => l.StartsWith("Exception"));
    }

    [Fact]
    public void DraggingThePreviewTurnsTheModel()
    {
        PlayOffline();
        Press("CHARACTER");
        Transform model = GameObject.Find("PreviewModel").transform;
        float before = model.localEulerAngles.y;

        var drag = GameObject.Find("CharModelDisplay").GetComponent<CharacterPreviewDragHandler>();
        drag.OnDrag(new PointerEventData(EventSystem.current) { delta = new Vector2(40f, 0f) });
        EngineLoop.Step(1);

        Assert.Equal(Mathf.Repeat(before - 20f, 360f), model.localEulerAngles.y, 2);
    }

    [Fact]
    public void InventoryEquipsAPotionIntoTheBagByEquipAndByDragAndDrop()
    {
        PlayOffline();
        var inv = InventoryManager.Instance;
        inv.AddToInventory(ShopItemType.HealthPotion, 1);
        Press("CHARACTER");
        Press("INVENTORY");

        Press("EQUIP →", "InvRow_HealthPotion");
        // With stacks above one, EQUIP asks how many first.
        if (Find("CONFIRM").Length == 1) Press("CONFIRM");
        Assert.Equal(ShopItemType.HealthPotion, inv.GetBagSlotType(0));
        Assert.Equal(0, inv.GetInventoryCount(ShopItemType.HealthPotion));

        Press("×", "BagSlot_0");
        Assert.Equal(ShopItemType.Empty, inv.GetBagSlotType(0));
        Assert.Equal(1, inv.GetInventoryCount(ShopItemType.HealthPotion));

        Drag("InvRow_HealthPotion", "BagSlot_0");
        Assert.Equal(ShopItemType.HealthPotion, inv.GetBagSlotType(0));
        Assert.Equal(1, inv.GetBagSlotCount(0));
        Assert.Equal(0, inv.GetInventoryCount(ShopItemType.HealthPotion));
        Assert.DoesNotContain(Play.Log, l => l.StartsWith("Exception"));
    }

    [Fact]
    public void InventoryStashesAPotionInAStoredBagAndItsViewTakesItBack()
    {
        PlayOffline();
        var inv = InventoryManager.Instance;
        inv.AddToInventory(ShopItemType.HealthPotion, 1);
        inv.AddToInventory(ShopItemType.BagTier2, 1);
        Press("CHARACTER");
        Press("INVENTORY");

        Drag("InvRow_HealthPotion", "InvRow_BagTier2");
        Assert.Equal(ShopItemType.HealthPotion, inv.GetBagTierSlotType(ShopItemType.BagTier2, 0));
        Assert.Equal(0, inv.GetInventoryCount(ShopItemType.HealthPotion));

        Press("VIEW", "InvRow_BagTier2");
        Assert.Equal("Bag Tier II (2 slots) — Contents", GameObject.Find("BagPopupTitle").GetComponent<Text>().text);
        Press("P", "BagPopupSlot_0");
        Assert.Equal(ShopItemType.Empty, inv.GetBagTierSlotType(ShopItemType.BagTier2, 0));
        Assert.Equal(1, inv.GetInventoryCount(ShopItemType.HealthPotion));
    }

    [Fact]
    public void InventoryDestroysOneItemThroughTheBin()
    {
        PlayOffline();
        var inv = InventoryManager.Instance;
        inv.AddToInventory(ShopItemType.HealthPotion, 2);
        Press("CHARACTER");
        Press("INVENTORY");

        Drag("InvRow_HealthPotion", "DestroyBin");
        Assert.Equal(2, inv.GetInventoryCount(ShopItemType.HealthPotion));
        Press("DESTROY");

        Assert.Equal(1, inv.GetInventoryCount(ShopItemType.HealthPotion));
    }

    [Fact]
    public void InventoryEquipsOrbyToThePetSlot()
    {
        PlayOffline();
        var inv = InventoryManager.Instance;
        inv.AddToInventory(ShopItemType.Orby, 1);
        Press("CHARACTER");
        Press("INVENTORY");

        Drag("InvRow_Orby", "PetSlot");

        Assert.Equal(ShopItemType.Orby, inv.GetPetSlot());
        Assert.Equal(0, inv.GetInventoryCount(ShopItemType.Orby));
        Assert.Equal("ORBY", GameObject.Find("PetSlot_Label").GetComponent<Text>().text);
    }

    [Fact]
    public void ShopBuysAHealthPotionWithMc()
    {
        using var server = Play.StartServer();
        SignInWith(server, p => p.McBalance = 1000);
        Assert.True(Play.Until(() => MetaProgression.Instance.permanentCores == 1000));

        Press("ADVENTURER'S GUILD");
        Press("SHOP");
        Press("MC", "ShopCard_0");

        Assert.True(Play.Until(() => InventoryManager.Instance.GetInventoryCount(ShopItemType.HealthPotion) == 1));
        var progression = Run(SupabaseClient.GetProgressionAsync());
        Assert.Equal(500, progression.total_mc_balance);
        Assert.Contains(progression.inventory, e => e.item == "health_potion" && e.tender == "mc" && e.count == 1);
        Assert.DoesNotContain(Play.Log, l => l.StartsWith("Exception"));
    }

    [Fact]
    public void ShopRefusesWhenTheServerHoldsTooLittleMcWithTheClientsMessage()
    {
        using var server = Play.StartServer();
        var player = SignInWith(server, p => p.McBalance = 500);
        Assert.True(Play.Until(() => MetaProgression.Instance.permanentCores == 500));
        Press("ADVENTURER'S GUILD");
        Press("SHOP");
        // The balance was spent elsewhere after the hub last pulled it.
        player.McBalance = 100;

        Press("MC", "ShopCard_0");

        Assert.True(Play.Until(() => InventoryMessage() == "Failed: insufficient_mc"));
        Assert.Equal(0, InventoryManager.Instance.GetInventoryCount(ShopItemType.HealthPotion));
        var progression = Run(SupabaseClient.GetProgressionAsync());
        Assert.Equal(100, progression.total_mc_balance);
        Assert.Empty(progression.inventory);
    }

    [Fact]
    public void SellSellsOneUnitForTheRowsMcPrice()
    {
        using var server = Play.StartServer();
        SignInWith(server, p => p.McItems["health_potion"] = 2);
        var inv = InventoryManager.Instance;
        Assert.True(Play.Until(() => inv.GetInventoryCount(ShopItemType.HealthPotion) == 2));
        Press("CHARACTER");
        Press("INVENTORY");

        Press("SELL", "InvRow_HealthPotion");
        Press("CONFIRM", "SellConfirmModal");

        Assert.True(Play.Until(() => inv.GetInventoryCount(ShopItemType.HealthPotion) == 1));
        var progression = Run(SupabaseClient.GetProgressionAsync());
        Assert.Equal(200, progression.total_mc_balance);
        Assert.Contains(progression.inventory, e => e.item == "health_potion" && e.tender == "mc" && e.count == 1);
        Assert.Equal(200, MetaProgression.Instance.permanentCores);
        Assert.Equal("x1", GameObject.Find("InvCount_HealthPotion").GetComponent<Text>().text);
        Assert.DoesNotContain(Play.Log, l => l.StartsWith("Exception"));
    }

    [Fact]
    public void SellPaysCcForAUnitBoughtWithCcAndKeepsAUnitTheServerRefuses()
    {
        using var server = Play.StartServer();
        SignInWith(server, p => p.CcItems["health_potion"] = 1);
        var inv = InventoryManager.Instance;
        Assert.True(Play.Until(() => inv.GetInventoryCount(ShopItemType.HealthPotion) == 1));
        // Picked up in a run, so the server has no record of it.
        inv.AddToInventory(ShopItemType.HiPotion, 1);
        Press("CHARACTER");
        Press("INVENTORY");

        Press("SELL", "InvRow_HealthPotion");
        Press("CONFIRM", "SellConfirmModal");
        Assert.True(Play.Until(() => inv.GetInventoryCount(ShopItemType.HealthPotion) == 0));
        var progression = Run(SupabaseClient.GetProgressionAsync());
        Assert.Equal(0.16f, progression.total_ccore_paid, 4);
        Assert.Equal(0, progression.total_mc_balance);

        Press("SELL", "InvRow_HiPotion");
        Press("CONFIRM", "SellConfirmModal");
        Assert.True(Play.Until(() => InventoryMessage() == "Failed: item_not_owned"));
        Assert.Equal(1, inv.GetInventoryCount(ShopItemType.HiPotion));
    }

    [Fact]
    public void HoldingTheStatGemResetsTheStats()
    {
        using var server = Play.StartServer();
        SignInWith(server, p => { p.Str = 2; p.Vit = 1; });
        Assert.True(Play.Until(() => PlayerStats.Instance.permanentSTR == 2));
        Press("ADVENTURER'S GUILD");
        Press("SHOP");
        Press("MC", "ShopCard_3");
        Assert.Single(Find("CANCEL", "StatGemOverlay"));

        Gamepad.Connect().Press(GamepadButton.South);
        EngineLoop.RunSeconds(3.5f);

        Assert.True(Play.Until(() => PlayerStats.Instance.unspentStatPoints == 3));
        Assert.Equal(0, PlayerStats.Instance.permanentSTR);
        Assert.Equal(0, PlayerStats.Instance.permanentVIT);
        var progression = Run(SupabaseClient.GetProgressionAsync());
        Assert.Equal(0, progression.permanent_str);
        Assert.Equal(3, progression.unspent_points);
        Assert.DoesNotContain(Play.Log, l => l.StartsWith("Exception"));
    }

    [Fact]
    public void StoreBuysTheSkinWithCcAndUnlocksEquipsASkin()
    {
        using var server = Play.StartServer();
        SignInWith(server, p => p.CcPaidDust = 100 * GameServer.Catalogue.DustPerCc);
        Assert.True(Play.Until(() => QuestSystem.Instance.LocalCCBalanceDust == 100 * GameServer.Catalogue.DustPerCc));
        Assert.Equal("guardian", CharacterSkinManager.Instance.CurrentSkin.id);

        Press("CHARACTER");
        Press("UNLOCKS");
        Press("YBOT\n100 CC");
        Press("BUY", "BuyBtn");

        Assert.True(Play.Until(() => CharacterSkinManager.Instance.CurrentSkin.id == "ybot"));
        var progression = Run(SupabaseClient.GetProgressionAsync());
        Assert.Contains("ybot", progression.owned_skins);
        Assert.Equal(100f, progression.total_ccore_spent);

        Press("◀  BACK");
        Press("CHARACTER");
        Press("UNLOCKS");
        Assert.Single(Find("YBOT\n✓ EQUIPPED"));
        Press("GUARDIAN\n✓ OWNED — TAP TO EQUIP");
        Assert.Equal("guardian", CharacterSkinManager.Instance.CurrentSkin.id);
        Assert.Single(Find("GUARDIAN\n✓ EQUIPPED"));
        Press("YBOT\n✓ OWNED — TAP TO EQUIP");
        Assert.Equal("ybot", CharacterSkinManager.Instance.CurrentSkin.id);
        Assert.DoesNotContain(Play.Log, l => l.StartsWith("Exception"));
    }

    [Fact]
    public void HowToPlayShowsItsSevenTabs()
    {
        PlayOffline();
        Press("HOW TO PLAY");
        Text content = GameObject.Find("HTPText").GetComponent<Text>();

        var shown = new List<string>();
        foreach (string tab in new[] { "CONTROLS", "THE GUARDIAN", "COMBAT", "LEVEL UP", "BOSSES", "EXTRACT SMART", "ECONOMY" })
        {
            Press(tab);
            Assert.DoesNotContain(content.text, shown);
            shown.Add(content.text);
        }
        Assert.StartsWith("A boss appears every 5 waves.", shown[4]);
    }

    [Fact]
    public void DisconnectWalletReloadsTheSceneToTheTitle()
    {
        using var server = Play.StartServer();
        SignInWith(server, p => { });

        Press("DISCONNECT WALLET");

        Assert.True(Play.Until(() => Find("CONNECT WALLET").Length == 1));
        Assert.Empty(Find("FRESH RUN"));
        Assert.False(WalletManager.Instance.IsConnected);
        Assert.False(SupabaseClient.HasAuthToken);
        Assert.DoesNotContain(Play.Log, l => l.StartsWith("Exception"));
    }

    static void PlayOffline()
    {
        Play.Boot();
        Play.Click("PLAY OFFLINE");
    }

    /// <summary>
    /// Makes the wallet first, so the server holds the player's state before the sign-in pulls it,
    /// and returns once both pulls have landed: the game's (stats, inventory) and the hub's sync.
    /// </summary>
    static GameServer.PlayerState SignInWith(GameServer.Server server, Action<GameServer.PlayerState> setUp)
    {
        Play.Boot();
        Play.Click("CONNECT WALLET");
        Assert.True(Play.Until(() => Play.Buttons("ACCEPT").Length == 1));
        GameServer.PlayerState player = server.Player(WalletManager.Instance.WalletAddress);
        setUp(player);
        bool statsPulled = false;
        PlayerStats.Instance.OnStatsChanged += () => statsPulled = true;
        Play.Click("ACCEPT");
        Assert.True(Play.Until(() => WalletManager.Instance.IsAuthenticated));
        Assert.True(Play.Until(() => statsPulled && Find("CHARACTER").Length == 1 && GameObject.Find("GuildSyncOverlay") == null));
        return player;
    }

    /// <summary>Active buttons by label (letter-spacing hair spaces ignored), optionally under an object of that name.</summary>
    static Button[] Find(string label, string under = null)
        => UnityEngine.Object.FindObjectsByType<Button>(FindObjectsSortMode.None)
            .Where(b => b.GetComponentsInChildren<Text>().Any(t => t.text.Replace("\u200A", "").Trim() == label))
            .Where(b => under == null || b.GetComponentsInParent<Transform>().Any(t => t.name == under))
            .ToArray();

    /// <summary>Presses the one interactable button labelled so, then runs a few frames.</summary>
    static void Press(string label, string under = null)
    {
        Button[] found = Find(label, under);
        Assert.True(found.Length == 1, $"{found.Length} buttons labelled '{label}'");
        Assert.True(found[0].interactable, $"'{label}' is not interactable");
        found[0].onClick.Invoke();
        EngineLoop.Step(3);
    }

    /// <summary>Drags from one object and drops on another, as the event system delivers it.</summary>
    static void Drag(string from, string to)
    {
        GameObject source = GameObject.Find(from);
        GameObject target = GameObject.Find(to);
        var data = new PointerEventData(EventSystem.current) { position = Vector2.zero };
        foreach (var h in source.GetComponents<IBeginDragHandler>()) h.OnBeginDrag(data);
        data.pointerCurrentRaycast = new RaycastResult { gameObject = target };
        foreach (var h in source.GetComponents<IDragHandler>()) h.OnDrag(data);
        foreach (var h in target.GetComponents<IDropHandler>()) h.OnDrop(data);
        foreach (var h in source.GetComponents<IEndDragHandler>()) h.OnEndDrag(data);
        EngineLoop.Step(3);
    }

    /// <summary>The inventory's message line, which the shop also writes its refusals to.</summary>
    static string InventoryMessage()
        => UnityEngine.Object.FindObjectsByType<Text>(FindObjectsInactive.Include, FindObjectsSortMode.None)
            .Single(t => t.name == "InvEmpty").text;

    static T Run<T>(Task<T> task)
    {
        Assert.True(Play.Until(() => task.IsCompleted));
        return task.Result;
    }
}
