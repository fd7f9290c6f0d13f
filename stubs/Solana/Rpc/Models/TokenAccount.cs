// Stand-in for the Solana.Unity.Rpc.Models token account models (Solana wallet SDK).
namespace Solana.Unity.Rpc.Models
{
    public class TokenAccount
    {
        public string PublicKey { get; set; }
        public TokenAccountInfo Account { get; set; }
    }

    public class TokenAccountInfo
    {
        public TokenAccountData Data { get; set; }
    }

    public class TokenAccountData
    {
        public ParsedTokenAccountData Parsed { get; set; }
    }

    public class ParsedTokenAccountData
    {
        public TokenAccountInfoDetails Info { get; set; }
    }

    public class TokenAccountInfoDetails
    {
        public TokenBalance TokenAmount { get; set; }
    }

    public class TokenBalance
    {
        // The raw amount in the token's smallest unit, as the RPC sends it (a decimal string).
        public string Amount { get; set; }
        public int Decimals { get; set; }
        public ulong AmountUlong => string.IsNullOrEmpty(Amount) ? 0UL : ulong.Parse(Amount, System.Globalization.CultureInfo.InvariantCulture);
    }
}
