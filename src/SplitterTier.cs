/// <summary>Splitter size: a King splits into Mediums, a Medium into Small thralls.</summary>
public enum SplitterTier
{
    King = 0,
    Medium = 1,
    Small = 2
}
