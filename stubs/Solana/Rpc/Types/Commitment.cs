// Stand-in for Solana.Unity.Rpc.Types.Commitment (Solana wallet SDK).
namespace Solana.Unity.Rpc.Types
{
    public enum Commitment
    {
        Finalized,
        Confirmed,
        Processed,
    }
}
