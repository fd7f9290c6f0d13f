/// <summary>
/// The four behaviour states an enemy can be in.
/// </summary>
public enum EnemyState
{
    Idle,
    Moving,
    Attacking,
    Dead
}
