/// <summary>Pooled object hooks: called when taken from and given back to the pool.</summary>
public interface IPoolable
{
    void OnPoolSpawn();
    void OnPoolReturn();
}
