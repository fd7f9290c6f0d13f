// Stand-in for Solana.Unity.Wallet.PublicKey (Solana wallet SDK): a 32-byte ed25519 key shown in base58.
using System;
using SimpleBase;

namespace Solana.Unity.Wallet
{
    /// <summary>
    /// Converts implicitly only to string; the SDK's PublicKey also converts implicitly from string
    /// and to and from byte arrays, and has on-curve and program-address helpers.
    /// </summary>
    public class PublicKey : IEquatable<PublicKey>
    {
        public const int PublicKeyLength = 32;

        public PublicKey(string key)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            byte[] bytes = Base58.Bitcoin.Decode(key);
            if (bytes.Length != PublicKeyLength) throw new ArgumentException("invalid key length", nameof(key));
            KeyBytes = bytes;
            Key = key;
        }

        public PublicKey(byte[] key)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            if (key.Length != PublicKeyLength) throw new ArgumentException("invalid key length", nameof(key));
            KeyBytes = (byte[])key.Clone();
            Key = Base58.Bitcoin.Encode(KeyBytes);
        }

        public string Key { get; }
        public byte[] KeyBytes { get; }

        public static implicit operator string(PublicKey publicKey)
        {
            return publicKey?.Key;
        }

        public bool Equals(PublicKey other)
        {
            return other != null && other.Key == Key;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as PublicKey);
        }

        public override int GetHashCode()
        {
            return Key.GetHashCode();
        }

        public override string ToString()
        {
            return Key;
        }
    }
}
