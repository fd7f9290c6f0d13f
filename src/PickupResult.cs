/// <summary>
/// Outcome of a pickup attempt: failed, bagged, inventoried or auto-sold.
/// </summary>
public enum PickupResult
{
    Failed,
    AddedToBag,
    AddedToInventory,
    AutoSold
}
