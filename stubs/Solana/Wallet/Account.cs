// Stand-in for Solana.Unity.Wallet.Account (Solana wallet SDK): an ed25519 key pair that signs.
using System;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Security;

namespace Solana.Unity.Wallet
{
    /// <summary>
    /// Has no PrivateKey property, unlike the SDK's Account; the key leaves the class only through
    /// the internal Seed.
    /// </summary>
    public class Account
    {
        private readonly Ed25519PrivateKeyParameters privateKey;

        // A new random key pair.
        public Account()
            : this(new Ed25519PrivateKeyParameters(new SecureRandom()))
        {
        }

        internal Account(byte[] seed)
            : this(new Ed25519PrivateKeyParameters(seed, 0))
        {
        }

        private Account(Ed25519PrivateKeyParameters key)
        {
            privateKey = key;
            PublicKey = new PublicKey(key.GeneratePublicKey().GetEncoded());
        }

        public PublicKey PublicKey { get; }

        internal byte[] Seed => privateKey.GetEncoded();

        // The 64-byte ed25519 signature over the message.
        public byte[] Sign(byte[] message)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));
            var signer = new Ed25519Signer();
            signer.Init(true, privateKey);
            signer.BlockUpdate(message, 0, message.Length);
            return signer.GenerateSignature();
        }

        public override string ToString()
        {
            return PublicKey.Key;
        }
    }
}
