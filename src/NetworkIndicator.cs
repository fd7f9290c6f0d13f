/// <summary>Network activity as SupabaseClient reports it: request and response pulses, and the offline state.</summary>
public static class NetworkIndicator
{
    public static void PulseUpload()
    {
    }

    public static void PulseDownload()
    {
    }

    public static void SetOffline(bool offline)
    {
    }
}
