/// <summary>
/// Kinds of hit visual; each but SwordSlash gets its own tint.
/// </summary>
public enum HitEffectType
{
    Heavy,
    Fire,
    Ice,
    Lightning,
    Magic,
    Shadow,
    SwordSlash
}
