// Stand-in for Solana.Unity.SDK.RpcCluster (Solana wallet SDK).
namespace Solana.Unity.SDK
{
    public enum RpcCluster
    {
        MainNet = 0,
        DevNet = 1,
        TestNet = 2,
        LocalNet = 3,
    }
}
