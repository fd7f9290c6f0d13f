/// <summary>
/// Maps <see cref="ShopItemType"/> and <see cref="QuestSampleType"/> ↔ server string keys like "health_potion".
/// </summary>
public static class InventoryKeys
{
    /// <summary>
    /// Maps the twelve listed item types to their keys. Any other value, including Empty, returns
    /// null, so callers must handle a missing key.
    /// </summary>
    public static string ToServerKey(ShopItemType type)
    {
        switch (type)
        {
            case ShopItemType.HealthPotion: return "health_potion";
            case ShopItemType.HiPotion: return "hi_potion";
            case ShopItemType.SuperPotion: return "super_potion";
            case ShopItemType.StatGem: return "stat_gem";
            // Each key string here must match its case in FromServerKey exactly, or the type will
            // not survive a round trip to the server and back.
            case ShopItemType.ManasMagnet: return "mana_magnet";
            case ShopItemType.PureWater: return "pure_water";
            case ShopItemType.Pickaxe: return "pickaxe";
            case ShopItemType.Orby: return "orby";
            case ShopItemType.StarterBag: return "starter_bag";
            case ShopItemType.BagTier2: return "bag_tier_2";
            case ShopItemType.BagTier3: return "bag_tier_3";
            case ShopItemType.BagTier4: return "bag_tier_4";
            default: return null;
        }
    }

    public static ShopItemType FromServerKey(string key)
    {
        // Null or empty keys give Empty without reaching the switch.
        if (string.IsNullOrEmpty(key)) return ShopItemType.Empty;
        // String matching is exact and case-sensitive, so "Health_Potion" or "health_potion "
        // falls to the default.
        switch (key)
        {
            case "health_potion": return ShopItemType.HealthPotion;
            case "hi_potion": return ShopItemType.HiPotion;
            case "super_potion": return ShopItemType.SuperPotion;
            case "stat_gem": return ShopItemType.StatGem;
            case "mana_magnet": return ShopItemType.ManasMagnet;
            case "pure_water": return ShopItemType.PureWater;
            case "pickaxe": return ShopItemType.Pickaxe;
            case "orby": return ShopItemType.Orby;
            case "starter_bag": return ShopItemType.StarterBag;
            case "bag_tier_2": return ShopItemType.BagTier2;
            case "bag_tier_3": return ShopItemType.BagTier3;
            case "bag_tier_4": return ShopItemType.BagTier4;
            // Unknown keys give Empty rather than throwing, so unrecognised server data reads the
            // same as an empty slot.
            default: return ShopItemType.Empty;
        }
    }

    /// <summary>
    /// This overload is chosen by argument type. Like the item overload, it returns null for Empty
    /// and any unlisted value.
    /// </summary>
    public static string ToServerKey(QuestSampleType type)
    {
        switch (type)
        {
            case QuestSampleType.SlimeSample: return "slime_sample";
            case QuestSampleType.SplitterSample: return "splitter_sample";
            case QuestSampleType.SporekinSample: return "sporekin_sample";
            case QuestSampleType.BossSlimeSample: return "boss_slime_sample";
            case QuestSampleType.DragonScale: return "dragon_scale";
            default: return null;
        }
    }

    /// <summary>
    /// Null, empty or unknown keys give QuestSampleType.Empty.
    /// </summary>
    public static QuestSampleType QuestSampleFromServerKey(string key)
    {
        if (string.IsNullOrEmpty(key)) return QuestSampleType.Empty;
        // Matching is exact and case-sensitive, as in FromServerKey.
        switch (key)
        {
            case "slime_sample": return QuestSampleType.SlimeSample;
            case "splitter_sample": return QuestSampleType.SplitterSample;
            case "sporekin_sample": return QuestSampleType.SporekinSample;
            case "boss_slime_sample": return QuestSampleType.BossSlimeSample;
            case "dragon_scale": return QuestSampleType.DragonScale;
            default: return QuestSampleType.Empty;
        }
    }

    /// <summary>
    /// Display text need not follow the enum name: SporekinSample is shown as "Sporekin Cap".
    /// </summary>
    public static string ToQuestSampleDisplayName(QuestSampleType type)
    {
        switch (type)
        {
            case QuestSampleType.SlimeSample: return "Slime Sample";
            case QuestSampleType.SplitterSample: return "Splitter Sample";
            case QuestSampleType.SporekinSample: return "Sporekin Cap";
            case QuestSampleType.BossSlimeSample: return "Boss Slime Sample";
            case QuestSampleType.DragonScale: return "Dragon Scale";
            // Empty and unlisted values give an empty string, not null, so the result can go
            // straight into a Text component.
            default: return "";
        }
    }

    /// <summary>Compact label for slot tiles.</summary>
    public static string ToQuestSampleShortLabel(QuestSampleType type)
    {
        // Every label is at most six characters long, the longest being "DRAGON", which keeps it
        // readable on a small tile.
        switch (type)
        {
            case QuestSampleType.SlimeSample: return "SLIME";
            case QuestSampleType.SplitterSample: return "SPLIT";
            case QuestSampleType.SporekinSample: return "SPORE";
            case QuestSampleType.BossSlimeSample: return "BOSS";
            case QuestSampleType.DragonScale: return "DRAGON";
            // Empty and unlisted values give an empty string, so a blank tile shows no label.
            default: return "";
        }
    }
}
