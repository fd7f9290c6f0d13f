/// <summary>The twelve attacks; None means an empty slot.</summary>
public enum AttackType
{
    None = 0,
    Punch,
    SwordShield,
    BowArrow,
    RockShot,
    FireBurst,
    LightningChain,
    LightBeam,
    GravityWell,
    HealingPulse,
    ShadowStrike,
    WaterWave,
    WindSlash
}
