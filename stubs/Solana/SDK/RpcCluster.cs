// Stand-in for Solana.Unity.SDK.RpcCluster (Solana wallet SDK).
namespace Solana.Unity.SDK
{
    public enum RpcCluster
    {
        DevNet = 1,
    }
}
