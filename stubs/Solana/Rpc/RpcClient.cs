// Stand-in for the Solana wallet SDK's JSON-RPC client: getTokenAccountsByOwner over HttpClient.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Solana.Unity.Rpc.Core.Http;
using Solana.Unity.Rpc.Messages;
using Solana.Unity.Rpc.Models;
using Solana.Unity.Rpc.Types;

namespace Solana.Unity.Rpc
{
    internal sealed class RpcClient : IRpcClient
    {
        // Setting SOLANA_RPC_URL: the JSON-RPC endpoint; when unset, the wallet's cluster URL.
        public const string UrlVariable = "SOLANA_RPC_URL";

        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        private readonly string clusterUrl;
        private int nextId = 1;

        public RpcClient(string clusterUrl)
        {
            this.clusterUrl = clusterUrl;
        }

        private string Url
        {
            get
            {
                string url = Environment.GetEnvironmentVariable(UrlVariable);
                return string.IsNullOrWhiteSpace(url) ? clusterUrl : url.Trim();
            }
        }

        public async Task<RequestResult<ResponseValue<List<TokenAccount>>>> GetTokenAccountsByOwnerAsync(
            string ownerPubKey, string tokenMintPubKey = null, string tokenProgramId = null,
            Commitment commitment = default)
        {
            if (string.IsNullOrEmpty(ownerPubKey)) throw new ArgumentException("An owner is required.", nameof(ownerPubKey));
            if (string.IsNullOrEmpty(tokenMintPubKey) && string.IsNullOrEmpty(tokenProgramId))
                throw new ArgumentException("Either a token mint or a token program id is required.");

            var buffer = new MemoryStream();
            using (var w = new Utf8JsonWriter(buffer))
            {
                w.WriteStartObject();
                w.WriteString("jsonrpc", "2.0");
                w.WriteNumber("id", nextId++);
                w.WriteString("method", "getTokenAccountsByOwner");
                w.WriteStartArray("params");
                w.WriteStringValue(ownerPubKey);
                w.WriteStartObject();
                if (!string.IsNullOrEmpty(tokenMintPubKey)) w.WriteString("mint", tokenMintPubKey);
                else w.WriteString("programId", tokenProgramId);
                w.WriteEndObject();
                w.WriteStartObject();
                w.WriteString("commitment", commitment.ToString().ToLowerInvariant());
                w.WriteString("encoding", "jsonParsed");
                w.WriteEndObject();
                w.WriteEndArray();
                w.WriteEndObject();
            }

            // A transport failure (no HTTP reply) is thrown to the caller.
            var content = new ByteArrayContent(buffer.ToArray());
            content.Headers.TryAddWithoutValidation("Content-Type", "application/json");
            using HttpResponseMessage response = await client.PostAsync(Url, content).ConfigureAwait(false);
            string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            var result = new RequestResult<ResponseValue<List<TokenAccount>>> { HttpStatusCode = response.StatusCode };
            if (!response.IsSuccessStatusCode)
            {
                result.Reason = response.ReasonPhrase;
                return result;
            }
            try
            {
                using JsonDocument doc = JsonDocument.Parse(body);
                JsonElement root = doc.RootElement;
                if (root.TryGetProperty("error", out JsonElement error) && error.ValueKind == JsonValueKind.Object)
                {
                    result.Reason = Str(error, "message");
                    if (error.TryGetProperty("code", out JsonElement code) && code.TryGetInt32(out int c)) result.ServerErrorCode = c;
                    return result;
                }
                if (!root.TryGetProperty("result", out JsonElement res) || res.ValueKind != JsonValueKind.Object)
                {
                    result.Reason = "Response has no result.";
                    return result;
                }
                result.Result = ReadResponse(res);
                result.WasSuccessful = true;
                result.Reason = "OK";
            }
            catch (Exception e) when (e is JsonException || e is InvalidOperationException || e is FormatException)
            {
                result.Reason = "Unable to parse json.";
                result.HttpStatusCode = HttpStatusCode.InternalServerError;
            }
            return result;
        }

        /// <summary>
        /// Reads only the slot, each account's pubkey, and its tokenAmount amount and decimals; the
        /// SDK's client fills the whole parsed account, including mint, owner, state, lamports and
        /// uiAmount.
        /// </summary>
        private static ResponseValue<List<TokenAccount>> ReadResponse(JsonElement res)
        {
            var value = new ResponseValue<List<TokenAccount>> { Context = new ContextObj() };
            if (res.TryGetProperty("context", out JsonElement ctx) && ctx.ValueKind == JsonValueKind.Object
                && ctx.TryGetProperty("slot", out JsonElement slot) && slot.TryGetUInt64(out ulong s))
                value.Context.Slot = s;
            if (!res.TryGetProperty("value", out JsonElement items) || items.ValueKind != JsonValueKind.Array) return value;
            value.Value = new List<TokenAccount>();
            foreach (JsonElement item in items.EnumerateArray())
            {
                var account = new TokenAccount { PublicKey = Str(item, "pubkey") };
                JsonElement info = Walk(item, "account", "data", "parsed", "info");
                JsonElement amount = Walk(info, "tokenAmount");
                if (info.ValueKind == JsonValueKind.Object)
                {
                    var details = new TokenAccountInfoDetails();
                    if (amount.ValueKind == JsonValueKind.Object)
                    {
                        details.TokenAmount = new TokenBalance { Amount = Str(amount, "amount") };
                        if (amount.TryGetProperty("decimals", out JsonElement d) && d.TryGetInt32(out int decimals))
                            details.TokenAmount.Decimals = decimals;
                    }
                    account.Account = new TokenAccountInfo
                    {
                        Data = new TokenAccountData { Parsed = new ParsedTokenAccountData { Info = details } },
                    };
                }
                value.Value.Add(account);
            }
            return value;
        }

        private static JsonElement Walk(JsonElement e, params string[] path)
        {
            foreach (string name in path)
            {
                if (e.ValueKind != JsonValueKind.Object || !e.TryGetProperty(name, out e)) return default;
            }
            return e;
        }

        private static string Str(JsonElement e, string name)
        {
            if (e.ValueKind != JsonValueKind.Object || !e.TryGetProperty(name, out JsonElement v)) return null;
            return v.ValueKind == JsonValueKind.String ? v.GetString() : v.ValueKind == JsonValueKind.Null ? null : v.GetRawText();
        }
    }
}
