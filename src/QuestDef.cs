using UnityEngine;

/// <summary>
/// A guild contract: the samples it asks for, its CC reward and accept cost, and the rank it needs.
/// questId is the server's contract key. The table is QuestSystem.QUEST_DEFS.
/// </summary>
public struct QuestDef
{
    public string questId;
    public string displayName;
    public string loreBlurb;
    public string subjectArtKey;
    public QuestSampleType sampleType;
    public int requiredCount;
    public int rewardCC;
    public int costCC;
    public Color displayColor;
    public GuildRank requiredRank;
    public bool isLocked;
}
