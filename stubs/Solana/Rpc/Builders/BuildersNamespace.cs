// Stand-in for the Solana.Unity.Rpc.Builders namespace (Solana wallet SDK); the game names it but uses nothing in it.
namespace Solana.Unity.Rpc.Builders
{
    internal static class BuildersNamespace
    {
    }
}
