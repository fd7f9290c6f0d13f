/// <summary>Quest sample ids; the name is persisted in keys ("quest_" + name). Empty means no sample.</summary>
public enum QuestSampleType
{
    Empty = 0,
    SlimeSample = 1,
    SplitterSample = 2,
    SporekinSample = 3,
    BossSlimeSample = 4,
    DragonScale = 5
}
