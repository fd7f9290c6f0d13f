// Stand-in for Solana.Unity.SDK.WalletBase (Solana wallet SDK).
using System;
using System.Threading.Tasks;
using Solana.Unity.Rpc;
using Solana.Unity.Wallet;

namespace Solana.Unity.SDK
{
    public abstract class WalletBase
    {
        // The game builds its wallet on DevNet only.
        private const string DevNetUrl = "https://api.devnet.solana.com";

        private IRpcClient rpcClient;

        public Account Account { get; protected set; }

        public IRpcClient ActiveRpcClient => rpcClient ??= new RpcClient(DevNetUrl);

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
    }
}
