using System.Globalization;

/// <summary>
/// SplitMix64 generator over a 64-bit state. A class, so one generator can be passed to several
/// helpers in a row and each continues the same stream.
/// </summary>
public class SplitMix64
{
    private const ulong Golden = 0x9E3779B97F4A7C15UL;

    private ulong state;

    public SplitMix64(ulong seed)
    {
        state = seed;
    }

    public ulong NextULong()
    {
        state += Golden;
        return Scramble(state);
    }

    /// <summary>Uniform in [0, 1), from the top 53 bits.</summary>
    public double NextDouble()
    {
        return (NextULong() >> 11) * (1.0 / (1UL << 53));
    }

    /// <summary>Derives an independent seed from a seed and a salt (e.g. the wave number).</summary>
    public static ulong Mix(ulong seed, ulong salt)
    {
        return Scramble(seed ^ Scramble(salt + Golden));
    }

    /// <summary>
    /// Reads a hex seed (the server sends 32 hex digits); the first 16 digits give the 64-bit
    /// value. Returns 0 for text that is not hex.
    /// </summary>
    public static ulong ParseHex(string hex)
    {
        if (string.IsNullOrEmpty(hex)) return 0UL;
        string head = hex.Length > 16 ? hex.Substring(0, 16) : hex;
        return ulong.TryParse(head, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out ulong value) ? value : 0UL;
    }

    private static ulong Scramble(ulong z)
    {
        z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
        z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
        return z ^ (z >> 31);
    }
}
