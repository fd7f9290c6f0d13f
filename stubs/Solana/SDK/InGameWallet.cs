// Stand-in for Solana.Unity.SDK.InGameWallet (Solana wallet SDK): a local key pair kept encrypted in PlayerPrefs.
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Solana.Unity.Wallet;
using UnityEngine;

namespace Solana.Unity.SDK
{
    public class InGameWallet : WalletBase
    {
        private const string KeystoreKey = "EncryptedKeystore";
        private const string Version = "v1";
        private const int SaltSize = 16;
        private const int NonceSize = 12;
        private const int TagSize = 16;
        private const int Iterations = 100_000;

        /// <summary>
        /// The cluster argument is ignored in this stub, and the RPC client goes to DevNet or
        /// SOLANA_RPC_URL; the SDK's InGameWallet takes its RPC endpoint from the cluster.
        /// </summary>
        public InGameWallet(RpcCluster rpcCluster)
        {
        }

        // Makes a new random key pair and stores it in PlayerPrefs, encrypted under the password.
        public Task<Account> CreateAccount(string mnemonic = null, string password = null)
        {
            // Any mnemonic is rejected and a random key is made; the SDK's InGameWallet derives
            // the key pair from a given mnemonic, or from a newly generated one when none is
            // given.
            if (mnemonic != null) throw new NotSupportedException("Restoring from a mnemonic is not supported.");
            var account = new Account();
            PlayerPrefs.SetString(KeystoreKey, Encrypt(account.Seed, password ?? ""));
            PlayerPrefs.Save();
            Account = account;
            return Task.FromResult(account);
        }

        protected override Task<Account> LoginCore(string password)
        {
            string keystore = PlayerPrefs.GetString(KeystoreKey, null);
            byte[] seed = string.IsNullOrEmpty(keystore) ? null : Decrypt(keystore, password ?? "");
            return Task.FromResult(seed == null ? null : new Account(seed));
        }

        // Keystore: "v1:" + base64(salt | nonce | tag | ciphertext), AES-256-GCM keyed by PBKDF2-SHA256 of the password.
        private static string Encrypt(byte[] secret, string password)
        {
            byte[] salt = RandomNumberGenerator.GetBytes(SaltSize);
            byte[] nonce = RandomNumberGenerator.GetBytes(NonceSize);
            var tag = new byte[TagSize];
            var cipher = new byte[secret.Length];
            using (var aes = new AesGcm(DeriveKey(password, salt), TagSize))
            {
                aes.Encrypt(nonce, secret, cipher, tag);
            }
            var blob = new byte[SaltSize + NonceSize + TagSize + cipher.Length];
            Buffer.BlockCopy(salt, 0, blob, 0, SaltSize);
            Buffer.BlockCopy(nonce, 0, blob, SaltSize, NonceSize);
            Buffer.BlockCopy(tag, 0, blob, SaltSize + NonceSize, TagSize);
            Buffer.BlockCopy(cipher, 0, blob, SaltSize + NonceSize + TagSize, cipher.Length);
            return Version + ":" + Convert.ToBase64String(blob);
        }

        private static byte[] Decrypt(string keystore, string password)
        {
            try
            {
                if (!keystore.StartsWith(Version + ":", StringComparison.Ordinal)) return null;
                byte[] blob = Convert.FromBase64String(keystore.Substring(Version.Length + 1));
                int head = SaltSize + NonceSize + TagSize;
                if (blob.Length <= head) return null;
                var plain = new byte[blob.Length - head];
                using (var aes = new AesGcm(DeriveKey(password, blob.AsSpan(0, SaltSize).ToArray()), TagSize))
                {
                    aes.Decrypt(blob.AsSpan(SaltSize, NonceSize), blob.AsSpan(head), blob.AsSpan(SaltSize + NonceSize, TagSize), plain);
                }
                return plain;
            }
            catch (Exception e) when (e is CryptographicException || e is FormatException)
            {
                return null;
            }
        }

        private static byte[] DeriveKey(string password, byte[] salt)
        {
            return Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password), salt, Iterations, HashAlgorithmName.SHA256, 32);
        }
    }
}
