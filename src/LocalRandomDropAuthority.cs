using UnityEngine;

/// <summary>Drop authority that rolls token drops on the client.</summary>
public class LocalRandomDropAuthority : DropAuthority
{
    public override bool RollTokenDropForBoss(int wave, out int amount)
    {
        amount = 0;
        return false;
    }
}
