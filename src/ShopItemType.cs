/// <summary>Item ids. Names and ordinals are persisted in PlayerPrefs keys, so members are only ever appended.</summary>
public enum ShopItemType
{
    Empty = 0,
    HealthPotion = 1,
    HiPotion = 2,
    SuperPotion = 3,
    StatGem = 4,
    ManasMagnet = 5,
    PureWater = 6,
    Pickaxe = 7,
    Orby = 8,
    StarterBag = 9,
    BagTier2 = 10,
    BagTier3 = 11,
    BagTier4 = 12
}
