/// <summary>Level-up perk stones; each adds stat points or an effect per stack.</summary>
public enum PerkType
{
    GravityStone,
    VitalityStone,
    QuickStone,
    OmniStone,
    EarthStone
}
