/// <summary>The eight allocatable stats; the ordinal indexes the 8-slot stat arrays.</summary>
public enum StatType
{
    STR = 0,
    VIT = 1,
    SPD = 2,
    DEX = 3,
    INT = 4,
    DEF = 5,
    EVA = 6,
    FAVOR = 7
}
