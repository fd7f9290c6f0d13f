using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Server-tunable values from the game-config endpoint, with each caller's fallback while the map
/// is not loaded or lacks the key. The first read starts the fetch; a failed fetch is retried on a
/// later read.
/// </summary>
public static class RemoteStrings
{
    private static Dictionary<string, string> values = new Dictionary<string, string>();
    private static bool loaded;
    private static bool loading;

    public static string Get(string key, string fallback)
    {
        EnsureLoaded();
        return values.TryGetValue(key, out string value) && !string.IsNullOrEmpty(value) ? value : fallback;
    }

    public static int GetInt(string key, int fallback)
    {
        string value = Get(key, null);
        return value != null && int.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int n)
            ? n
            : fallback;
    }

    private static async void EnsureLoaded()
    {
        if (loaded || loading) return;
        loading = true;
        try
        {
            Dictionary<string, string> fetched = await SupabaseClient.GetGameConfigAsync();
            if (fetched != null)
            {
                values = fetched;
                loaded = true;
            }
        }
        catch (Exception)
        {
        }
        finally
        {
            loading = false;
        }
    }
}
