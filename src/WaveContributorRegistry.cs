using System.Collections.Generic;
using UnityEngine;

/// <summary>Registre passif des contributeurs actifs de la wave spawn loop.</summary>
public static class WaveContributorRegistry
{
    private static readonly List<IWaveContributor> contributors = new List<IWaveContributor>();

    public static void Register(IWaveContributor c)
    {
        // Nulls and repeats are ignored, so each contributor adds to a wave's budget once.
        if (c == null || contributors.Contains(c)) return;
        contributors.Add(c);
    }

    public static void Unregister(IWaveContributor c)
    {
        contributors.Remove(c);
    }

    /// <summary>Calcule le budget agrégé de tous les contributeurs pour la wave donnée.</summary>
    public static WaveBudget GetBudgetForWave(int wave)
    {
        // Starts from default. Contributors run in registration order, and each sees the earlier
        // changes through ref.
        WaveBudget effective = default;

        for (int i = 0; i < contributors.Count; i++)
        {
            if (contributors[i] == null) continue;
            contributors[i].ContributeBudget(wave, ref effective);
        }

        return effective;
    }

    public static void Clear() => contributors.Clear();
}
