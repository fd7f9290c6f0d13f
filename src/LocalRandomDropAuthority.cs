using UnityEngine;

/// <summary>Drop authority that rolls token drops on the client.</summary>
public class LocalRandomDropAuthority : DropAuthority
{
    /// <summary>A boss drops between one token and the per-boss cap.</summary>
    public override bool RollTokenDropForBoss(int wave, out int amount)
    {
        var cfg = GameBalanceConfig.Instance;
        int cap = cfg != null ? cfg.tokensPerBoss : 1;
        amount = cap > 0 ? Random.Range(1, cap + 1) : 0;
        return amount > 0;
    }
}
