/// <summary>Adventurer licence ranks, lowest first (the server's license_rank letter); compared with &gt; and &lt;=.</summary>
public enum GuildRank
{
    G = 0,
    F = 1,
    E = 2,
    D = 3,
    C = 4,
    B = 5,
    A = 6,
    S = 7
}
