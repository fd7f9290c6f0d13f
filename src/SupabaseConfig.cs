/// <summary>
/// Single source of truth for Supabase connection. Edit these two values or leave empty for local-only.
/// </summary>
public static class SupabaseConfig
{
    /// <summary>No trailing slash.</summary>
    public const string SUPABASE_URL = "https://game-backend.example";

    public const string SUPABASE_ANON_KEY = "YOUR_SUPABASE_ANON_KEY";

    /// <summary>Table that mirrors <see cref="PlayerSaveData"/> JSON.</summary>
    public const string PLAYERS_TABLE = "players";

    /// <summary>
    /// This only checks that both values are non-empty. Their format is not validated.
    /// </summary>
    public static bool IsConfigured =>
        !string.IsNullOrEmpty(SUPABASE_URL) && !string.IsNullOrEmpty(SUPABASE_ANON_KEY);
}
