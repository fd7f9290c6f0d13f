using System.Collections.Generic;
using UnityEngine;

/// <summary>Registre passif des contributeurs actifs de la wave spawn loop.</summary>
public static class WaveContributorRegistry
{
    private static readonly List<IWaveContributor> contributors = new List<IWaveContributor>();

    public static void Register(IWaveContributor contributor)
    {
        // Nulls and repeats are ignored, so each contributor adds to a wave's budget once.
        if (contributor == null || contributors.Contains(contributor)) return;
        contributors.Add(contributor);
    }

    public static void Unregister(IWaveContributor contributor)
    {
        contributors.Remove(contributor);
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
