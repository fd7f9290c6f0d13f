// Stand-in for Solana.Unity.Rpc.IRpcClient (Solana wallet SDK).
using System.Collections.Generic;
using System.Threading.Tasks;
using Solana.Unity.Rpc.Core.Http;
using Solana.Unity.Rpc.Messages;
using Solana.Unity.Rpc.Models;
using Solana.Unity.Rpc.Types;

namespace Solana.Unity.Rpc
{
    /// <summary>
    /// Declares a single RPC call, unlike the SDK's IRpcClient, which declares many RPC methods.
    /// </summary>
    public interface IRpcClient
    {
        Task<RequestResult<ResponseValue<List<TokenAccount>>>> GetTokenAccountsByOwnerAsync(
            string ownerPubKey, string tokenMintPubKey = null, string tokenProgramId = null,
            Commitment commitment = default);
    }
}
