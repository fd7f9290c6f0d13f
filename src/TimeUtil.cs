/*
 * Formats the current time or a given time as a millisecond-precision ISO 8601 string, and returns
 * the current Unix time in seconds.
 */
using System;
using System.Globalization;

/// <summary>
/// Client-safe UTC helpers.
/// </summary>
public static class TimeUtil
{
    /// <summary>
    /// The Z is written literally; ToIsoUtc does no conversion, so callers must pass UTC values.
    /// </summary>
    public const string IsoUtcFormat = "yyyy-MM-ddTHH:mm:ss.fffZ";

    public static string NowIsoUtc() => DateTime.UtcNow.ToString(IsoUtcFormat, CultureInfo.InvariantCulture);
    public static string ToIsoUtc(DateTime utc) => utc.ToString(IsoUtcFormat, CultureInfo.InvariantCulture);
    public static long NowUnixSeconds() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();
}
