using System.Collections.Generic;

/// <summary>
/// What a finished run earned, built by MetaProgression at run end, stamped by GameManager and
/// shown by the results popup and the hub. The mc* fields hold the server's split once
/// serverSegmentsPresent is set.
/// </summary>
public struct RunEndResult
{
    public bool wasExtraction;
    public bool wasTreeDeath;

    public long coresKept;
    public long coresLost;
    public int levelsCredited;
    public int newLevelsReached;
    public int pointsAwarded;

    public int preRunCreditedLevel;
    public long preRunBankedMC;

    public bool serverSegmentsPresent;
    public long mcDirect;
    public long mcPending;
    public long mcPenaltyKept;
    public long mcToTreasury;
    public long dailyCap;
    public long vaultCap;
    public long creditedToday;

    public bool petEquipped;
    public int petPreRunLevel;
    public int petPreRunXP;
    public int petPostRunLevel;
    public int petPostRunXP;
    public int petXPGained;

    public Dictionary<ShopItemType, int> preRunInventorySnapshot;
    public Dictionary<ShopItemType, int> postRunInventorySnapshot;
    public Dictionary<ShopItemType, int> itemsExtractedDelta;
}
