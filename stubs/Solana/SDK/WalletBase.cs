// Stand-in for Solana.Unity.SDK.WalletBase (Solana wallet SDK).
using System;
using System.Threading.Tasks;
using Solana.Unity.Rpc;
using Solana.Unity.Wallet;

namespace Solana.Unity.SDK
{
    public abstract class WalletBase
    {
        private readonly string customRpcUri;
        private IRpcClient rpcClient;

        protected WalletBase(RpcCluster rpcCluster, string customRpcUri)
        {
            RpcCluster = rpcCluster;
            this.customRpcUri = customRpcUri;
        }

        public RpcCluster RpcCluster { get; }
        public Account Account { get; protected set; }

        public IRpcClient ActiveRpcClient => rpcClient ??= new RpcClient(customRpcUri ?? DefaultUrl(RpcCluster));

        // Null when there is no account to log into or the password does not open it.
        public async Task<Account> Login(string password = null)
        {
            Account = await LoginCore(password);
            return Account;
        }

        public virtual void Logout()
        {
            Account = null;
        }

        public virtual Task<byte[]> SignMessage(byte[] message)
        {
            if (Account == null) throw new InvalidOperationException("No account is logged in.");
            return Task.FromResult(Account.Sign(message));
        }

        protected abstract Task<Account> LoginCore(string password);

        private static string DefaultUrl(RpcCluster cluster)
        {
            switch (cluster)
            {
                case RpcCluster.MainNet: return "https://api.mainnet-beta.solana.com";
                case RpcCluster.TestNet: return "https://api.testnet.solana.com";
                case RpcCluster.LocalNet: return "http://127.0.0.1:8899";
                default: return "https://api.devnet.solana.com";
            }
        }
    }
}
