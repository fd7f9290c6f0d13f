// Part of the stand-in for the game's server: sign-in, progression, runs and the MC/CC economy endpoints.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using SimpleBase;

namespace GameServer
{
    public sealed partial class Server
    {
        // ── auth-verify ──

        private Reply AuthVerify(JsonElement body, DateTime now)
        {
            string wallet = Str(body, "wallet");
            string problem = CheckChallenge(wallet, Str(body, "signature"), Str(body, "message"), now);
            if (problem != null) return Reply.Of(401, new { error = problem, reason_code = "invalid_signature" });
            Session session = IssueToken(wallet, now);
            return Reply.Of(200, new { token = session.Token, expires_at = session.ExpiresAt });
        }

        // Null when the message is a fresh challenge for this wallet, signed by the wallet's key.
        // The challenge is four lines: "<game> Auth v1", "Wallet: <base58>", "Nonce: <hex>",
        // "Timestamp: <yyyy-MM-ddTHH:mm:ssZ>".
        private static string CheckChallenge(string wallet, string signature, string message, DateTime now)
        {
            if (string.IsNullOrEmpty(wallet) || string.IsNullOrEmpty(signature) || string.IsNullOrEmpty(message))
                return "wallet, signature and message are required";
            string[] lines = message.Split('\n');
            if (lines.Length != 4 || !lines[0].EndsWith(" Auth v1", StringComparison.Ordinal) || lines[0].Length <= " Auth v1".Length)
                return "message is not a sign-in challenge";
            if (lines[1] != "Wallet: " + wallet) return "challenge is for another wallet";
            if (!lines[2].StartsWith("Nonce: ", StringComparison.Ordinal) || lines[2].Length <= "Nonce: ".Length)
                return "challenge has no nonce";
            if (!lines[3].StartsWith("Timestamp: ", StringComparison.Ordinal)
                || !DateTime.TryParseExact(lines[3].Substring("Timestamp: ".Length), "yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture,
                    DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out DateTime stamp))
                return "challenge has no timestamp";
            if (Math.Abs((now - stamp).TotalSeconds) > Catalogue.ChallengeMaxSkewSeconds) return "challenge timestamp is stale";

            byte[] key, sig;
            try
            {
                key = Base58.Bitcoin.Decode(wallet);
                sig = Convert.FromBase64String(signature);
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException)
            {
                return "wallet or signature is not encoded right";
            }
            if (key.Length != 32 || sig.Length != 64) return "wallet or signature has the wrong length";
            try
            {
                var verifier = new Ed25519Signer();
                verifier.Init(false, new Ed25519PublicKeyParameters(key, 0));
                byte[] bytes = Encoding.UTF8.GetBytes(message);
                verifier.BlockUpdate(bytes, 0, bytes.Length);
                return verifier.VerifySignature(sig) ? null : "signature does not verify";
            }
            catch (Exception e) when (e is ArgumentException || e is InvalidOperationException)
            {
                return "wallet is not an ed25519 key";
            }
        }

        // ── get-progression ──

        private Reply GetProgression(Call c)
        {
            PlayerState p = c.Player;
            var inventory = new List<object>();
            foreach (var kv in p.McItems.Where(kv => kv.Value > 0).OrderBy(kv => kv.Key, StringComparer.Ordinal))
                inventory.Add(new { item = kv.Key, tender = "mc", count = kv.Value });
            foreach (var kv in p.CcItems.Where(kv => kv.Value > 0).OrderBy(kv => kv.Key, StringComparer.Ordinal))
                inventory.Add(new { item = kv.Key, tender = "cc", count = kv.Value });
            return Reply.Of(200, new
            {
                wallet_address = p.Wallet,
                total_cores_earned = p.CoresEarned,
                total_ccore_paid = (float)(p.CcPaidDust / (double)Catalogue.DustPerCc),
                total_ccore_spent = (float)(p.CcTakenDust / (double)Catalogue.DustPerCc),
                credited_level = p.CreditedLevel,
                highest_checkpoint_wave = p.HighestCheckpointWave,
                flagged = false,
                flag_count = 0,
                banned = false,
                permanent_str = p.Str,
                permanent_vit = p.Vit,
                permanent_spd = p.Spd,
                permanent_dex = p.Dex,
                permanent_int = p.Int,
                permanent_per = p.Per,
                permanent_def = p.Def,
                permanent_eva = p.Eva,
                permanent_favor = p.Favor,
                unspent_points = p.UnspentPoints,
                total_mc_balance = p.McBalance,
                total_mc_earned = p.McEarned,
                total_mc_spent = p.McSpent,
                total_mc_converted = p.McConverted,
                mc_pending_balance = 0L,
                mc_credited_today = p.McCreditedToday,
                mc_credited_today_date = p.TodayUtc,
                cc_credited_today_dust = p.CcCreditedTodayDust,
                cc_credited_today_date = p.TodayUtc,
                cc_daily_cap_dust = 0L,
                inventory,
                stat_gem_free_resets_remaining = Catalogue.StatGemFreeResets,
                stat_gem_next_cost_mc = 0L,
                pet_slot_item = p.PetSlotItem,
                owned_skins = p.OwnedSkins.ToArray(),
                proving_quest_complete = p.ProvingQuestComplete,
                has_g_license = p.HasGLicense,
                license_rank = p.LicenseRank,
            });
        }

        // ── get-run-history ──

        private Reply GetRunHistory(Call c)
        {
            PlayerState p = c.Player;
            return Reply.Of(200, new
            {
                wallet_address = p.Wallet,
                runs = Enumerable.Reverse(p.Runs).ToArray(),
                conversions = Enumerable.Reverse(p.Conversions).ToArray(),
            });
        }

        // ── run-start ──

        private Reply RunStart(Call c)
        {
            string runId = Str(c.Body, "run_id");
            if (string.IsNullOrEmpty(runId) || runId.Length > 128)
                return Reply.Of(422, new { ok = false, reason_code = "invalid_run_id" });
            if (c.Player.StartedRuns.TryGetValue(runId, out StartedRun run))
            {
                // A repeated start of the same unfinished run gets the same seed back.
                if (run.Submitted) return Reply.Of(422, new { ok = false, run_id = runId, reason_code = "duplicate_run" });
            }
            else
            {
                run = new StartedRun
                {
                    RunId = runId,
                    SeedHex = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant(),
                    StartedAt = c.Now,
                };
                c.Player.StartedRuns[runId] = run;
            }
            return Reply.Of(200, new { ok = true, run_id = runId, run_seed_hex = run.SeedHex });
        }

        // ── submit-extract ──

        private Reply SubmitExtract(Call c)
        {
            PlayerState p = c.Player;
            JsonElement b = c.Body;
            string runId = Str(b, "run_id");
            if (string.IsNullOrEmpty(runId) || !p.StartedRuns.TryGetValue(runId, out StartedRun run))
                return Rejected(runId, "unknown_run");
            if (run.Submitted) return Rejected(runId, "duplicate_run");
            string wallet = Str(b, "wallet_address") ?? Str(b, "wallet");
            if (wallet != null && wallet != p.Wallet) return Rejected(runId, "wallet_mismatch");

            int wave = Int(b, "wave_reached") ?? 0;
            int cores = Int(b, "cores_claimed") ?? 0;
            int kills = Int(b, "total_kills") ?? 0;
            int buildLevel = Int(b, "build_level") ?? 0;
            bool extracted = Bool(b, "extracted") ?? false;
            if (wave < 0 || cores < 0 || kills < 0 || buildLevel < 0) return Rejected(runId, "invalid_payload");

            // Quest samples carried out: [{item_id, count}], known sample ids only.
            var samples = new List<KeyValuePair<string, int>>();
            JsonElement list = Child(b, "samples", JsonValueKind.Array);
            if (list.ValueKind == JsonValueKind.Array)
            {
                foreach (JsonElement s in list.EnumerateArray())
                {
                    string id = Str(s, "item_id");
                    int n = Int(s, "count") ?? 0;
                    if (n < 0 || (n > 0 && Array.IndexOf(Catalogue.SampleIds, id) < 0)) return Rejected(runId, "invalid_payload");
                    if (n > 0) samples.Add(new KeyValuePair<string, int>(id, n));
                }
            }

            // The rule: an extracted run keeps its cores as MC; a run that ended any other way keeps its death share.
            long credited = extracted ? cores : (long)Math.Ceiling(cores * Catalogue.DeathCreditPercent);
            run.Submitted = true;
            p.CreditMc(credited);
            p.CoresEarned += credited;
            foreach (var s in samples) p.Samples[s.Key] = p.SampleCount(s.Key) + s.Value;
            if (extracted) p.HighestCheckpointWave = Math.Max(p.HighestCheckpointWave, wave / Catalogue.BossWaveEvery * Catalogue.BossWaveEvery);
            if (buildLevel > p.CreditedLevel)
            {
                // The new levels' stat points, as the client credits them: an extract rounds, a death rounds down.
                float points = (buildLevel - p.CreditedLevel) * (extracted ? Catalogue.ExtractPointPercent : Catalogue.DeathPointPercent);
                p.UnspentPoints += extracted ? (int)MathF.Round(points) : (int)MathF.Floor(points);
                p.CreditedLevel = buildLevel;
            }
            if (Bool(b, "proving_quest_complete") == true) p.ProvingQuestComplete = true;

            p.Runs.Add(new RunRow
            {
                run_id = runId,
                wave_reached = wave,
                cores_claimed = cores,
                cores_awarded = (int)credited,
                total_kills = kills,
                extracted = extracted,
                validation_status = "valid",
                utc_end_time = Str(b, "utc_end_time"),
                utc_submit_time = Iso(c.Now),
                client_run_seconds = (float)(Num(b, "client_run_seconds") ?? 0),
            });
            return Reply.Of(200, new
            {
                status = "valid",
                cores_awarded = (int)credited,
                ccore_amount = 0f,
                flags = new string[0],
                run_id = runId,
                security_mode = "INTERNAL_ONLY",
                payout_status = "skipped",
                mc_direct = credited,
                mc_pending = 0L,
                mc_penalty_kept = 0L,
                mc_to_treasury = 0L,
                mc_total_kept = credited,
                mc_pending_balance_after = 0L,
                daily_cap = 0L,
                vault_cap = 0L,
                credited_today = p.CcCreditedTodayDust,
            });
        }

        // A submit that can never be accepted; the client drops it from its pending buffer.
        private static Reply Rejected(string runId, string reason)
        {
            return Reply.Of(422, new { status = "rejected", reason_code = reason, run_id = runId, flags = new string[0] });
        }

        // ── convert-mc-to-cc ──

        private Reply ConvertMcToCc(Call c)
        {
            PlayerState p = c.Player;
            string reference = Str(c.Body, "reference_id");
            Reply earlier = Replay(p, c.Function, reference);
            if (earlier != null) return earlier;

            long? amount = Long(c.Body, "mc_amount");
            string reason = null;
            if (amount == null || amount <= 0) reason = "bad_amount";
            else if (amount % Catalogue.ConvertBatchMc != 0) reason = "batch_misaligned";
            else if (amount > p.McBalance) reason = "insufficient_mc";
            if (reason != null)
                return Reply.Of(422, new { ok = false, reason_code = reason, new_mc_balance = p.McBalance });

            long mc = amount.Value;
            long tax = mc * Catalogue.ConvertTaxPct / 100;
            long toConvert = mc - tax;
            long dust = toConvert * Catalogue.DustPerCc / Catalogue.McPerCc;
            float cc = (float)(dust / (double)Catalogue.DustPerCc);
            string tx = FakeTxSignature();
            p.McBalance -= mc;
            p.McConverted += mc;
            p.PayCc(dust);
            p.Conversions.Add(new ConversionRow
            {
                id = Guid.NewGuid().ToString(),
                mc_amount = mc,
                cc_amount = cc,
                rate_used = Catalogue.McPerCc,
                status = "confirmed",
                tx_signature = tx,
                utc_time = Iso(c.Now),
            });
            return Remember(p, c.Function, reference, Reply.Of(200, new
            {
                ok = true,
                idempotent = false,
                mc_debited = mc,
                mc_tax = tax,
                mc_to_convert = toConvert,
                cc_amount = cc,
                tx_signature = tx,
                new_mc_balance = p.McBalance,
                cc_credited_today_dust = p.CcCreditedTodayDust,
                cc_daily_cap_dust = 0L,
                cc_remaining_today_dust = 0L,
            }));
        }

        // ── reset-stats (the stat gem) ──

        private Reply ResetStats(Call c)
        {
            PlayerState p = c.Player;
            string reference = Str(c.Body, "reference_id");
            Reply earlier = Replay(p, c.Function, reference);
            if (earlier != null) return earlier;

            if (p.LastStatResetUtc != DateTime.MinValue)
            {
                double wait = Catalogue.StatGemCooldownSeconds - (c.Now - p.LastStatResetUtc).TotalSeconds;
                if (wait > 0)
                    return Reply.Of(429, new { ok = false, reason_code = "cooldown_active", retry_after_seconds = (int)Math.Ceiling(wait) });
            }
            // Every allocated point except PER returns to the unspent pool.
            int allocated = p.Str + p.Vit + p.Spd + p.Dex + p.Int + p.Def + p.Eva + p.Favor;
            if (allocated == 0) return Reply.Of(422, new { ok = false, reason_code = "identical_layout" });
            p.UnspentPoints += allocated;
            p.Str = p.Vit = p.Spd = p.Dex = p.Int = p.Def = p.Eva = p.Favor = 0;
            p.LastStatResetUtc = c.Now;
            p.StatResetCount++;
            return Remember(p, c.Function, reference, Reply.Of(200, new
            {
                ok = true,
                idempotent = false,
                permanent_str = 0,
                permanent_vit = 0,
                permanent_spd = 0,
                permanent_dex = 0,
                permanent_int = 0,
                permanent_per = p.Per,
                permanent_def = 0,
                permanent_eva = 0,
                permanent_favor = 0,
                unspent_points = p.UnspentPoints,
                new_mc_balance = p.McBalance,
                reset_at = Iso(c.Now),
                reset_number = p.StatResetCount,
                free_resets_remaining = Catalogue.StatGemFreeResets,
                next_cost_mc = 0L,
                retry_after_seconds = 0,
            }));
        }

        // ── spend-stat-points ──

        private Reply SpendStatPoints(Call c)
        {
            PlayerState p = c.Player;
            string reference = Str(c.Body, "reference_id");
            Reply earlier = Replay(p, c.Function, reference);
            if (earlier != null) return earlier;

            JsonElement s = Child(c.Body, "permanent_stats", JsonValueKind.Object);
            int[] now = { p.Str, p.Vit, p.Spd, p.Dex, p.Int, p.Per, p.Def, p.Eva, p.Favor };
            string[] names = { "str", "vit", "spd", "dex", "int", "per", "def", "eva", "favor" };
            var wanted = new int[names.Length];
            int spent = 0;
            bool fits = s.ValueKind == JsonValueKind.Object;
            for (int i = 0; fits && i < names.Length; i++)
            {
                int? v = Int(s, names[i]);
                // A stat can only go up, paid from the unspent points this server has.
                if (v == null || v < now[i]) { fits = false; break; }
                wanted[i] = v.Value;
                spent += v.Value - now[i];
            }
            if (!fits || spent > p.UnspentPoints)
                return Reply.Of(422, new
                {
                    ok = false,
                    reason_code = "insufficient_unspent",
                    error = "the layout spends points the server does not have",
                    permanent_stats = StatsOf(p),
                });
            p.Str = wanted[0]; p.Vit = wanted[1]; p.Spd = wanted[2]; p.Dex = wanted[3]; p.Int = wanted[4];
            p.Per = wanted[5]; p.Def = wanted[6]; p.Eva = wanted[7]; p.Favor = wanted[8];
            p.UnspentPoints -= spent;
            return Remember(p, c.Function, reference, Reply.Of(200, new { ok = true, permanent_stats = StatsOf(p), flags = new string[0] }));
        }

        private static object StatsOf(PlayerState p)
        {
            return new
            {
                str = p.Str, vit = p.Vit, spd = p.Spd, dex = p.Dex, @int = p.Int,
                per = p.Per, def = p.Def, eva = p.Eva, favor = p.Favor, unspent = p.UnspentPoints,
            };
        }

        // ── spend-mc / spend-cc ──

        private Reply Spend(Call c, bool cc)
        {
            PlayerState p = c.Player;
            string reference = Str(c.Body, "reference_id");
            Reply earlier = Replay(p, c.Function, reference);
            if (earlier != null) return earlier;

            string item = Str(c.Body, "item_type");
            if (item == null || !Catalogue.ShopPricesMc.TryGetValue(item, out long priceMc))
                return Reply.Of(422, new { ok = false, item_type = item, reason_code = cc ? "item_invalid" : "unknown_item_type" });
            bool stocked = p.ShopStock.TryGetValue(item, out int stock);
            if (stocked && stock <= 0)
                return Reply.Of(422, new { ok = false, item_type = item, reason_code = "out_of_stock" });
            if (Catalogue.ItemCaps.TryGetValue(item, out int cap) && p.ItemCount(item) + (p.PetSlotItem == item ? 1 : 0) >= cap)
                return Reply.Of(422, new { ok = false, item_type = item, reason_code = "item_cap_exceeded" });

            if (cc)
            {
                long dust = priceMc * Catalogue.CcDustPerMcPrice;
                if (p.CcBalanceDust < dust) return Reply.Of(422, new { ok = false, item_type = item, reason_code = "insufficient_cc" });
                p.CcTakenDust += dust;
                p.CcItems[item] = (p.CcItems.TryGetValue(item, out int n) ? n : 0) + 1;
                if (stocked) p.ShopStock[item] = stock - 1;
                return Remember(p, c.Function, reference, Reply.Of(200, new
                {
                    ok = true,
                    item_type = item,
                    cc_debited = (float)(dust / (double)Catalogue.DustPerCc),
                    tx_signature = FakeTxSignature(),
                }));
            }
            if (p.McBalance < priceMc) return Reply.Of(422, new { ok = false, item_type = item, reason_code = "insufficient_mc" });
            p.McBalance -= priceMc;
            p.McSpent += priceMc;
            p.McItems[item] = (p.McItems.TryGetValue(item, out int m) ? m : 0) + 1;
            if (stocked) p.ShopStock[item] = stock - 1;
            return Remember(p, c.Function, reference, Reply.Of(200, new
            {
                ok = true,
                item_type = item,
                mc_debited = priceMc,
                new_mc_balance = p.McBalance,
            }));
        }

        // ── purchase-skin ──

        private Reply PurchaseSkin(Call c)
        {
            PlayerState p = c.Player;
            string reference = Str(c.Body, "reference_id");
            Reply earlier = Replay(p, c.Function, reference);
            if (earlier != null) return earlier;

            string skin = Str(c.Body, "skin_id");
            if (skin == null || !Catalogue.SkinPricesDust.TryGetValue(skin, out long dust))
                return Reply.Of(422, new { ok = false, skin_id = skin, reason_code = "skin_invalid" });
            if (p.OwnedSkins.Contains(skin)) return Reply.Of(422, new { ok = false, skin_id = skin, reason_code = "already_owned" });
            if (p.CcBalanceDust < dust) return Reply.Of(422, new { ok = false, skin_id = skin, reason_code = "insufficient_cc" });
            p.CcTakenDust += dust;
            p.OwnedSkins.Add(skin);
            return Remember(p, c.Function, reference, Reply.Of(200, new
            {
                ok = true,
                idempotent = false,
                skin_id = skin,
                cc_debited = (float)(dust / (double)Catalogue.DustPerCc),
                tx_signature = FakeTxSignature(),
                pending_reconciliation = false,
            }));
        }

        // ── sell-item ──

        private Reply SellItem(Call c)
        {
            PlayerState p = c.Player;
            string reference = Str(c.Body, "reference_id");
            if (string.IsNullOrEmpty(reference)) return Reply.Of(422, new { ok = false, reason_code = "reference_id_required" });
            Reply earlier = Replay(p, c.Function, reference);
            if (earlier != null) return earlier;

            string item = Str(c.Body, "item_type");
            string tender = Str(c.Body, "tender")?.ToLowerInvariant();
            if (tender != "mc" && tender != "cc") return Reply.Of(422, new { ok = false, item_type = item, reason_code = "invalid_tender" });
            if (item == null || !Catalogue.Sellable.Contains(item))
                return Reply.Of(422, new { ok = false, item_type = item, reason_code = "item_not_sellable" });
            Dictionary<string, int> owned = tender == "mc" ? p.McItems : p.CcItems;
            if (!owned.TryGetValue(item, out int count) || count <= 0)
                return Reply.Of(422, new { ok = false, item_type = item, reason_code = "item_not_owned" });
            owned[item] = count - 1;

            if (tender == "mc")
            {
                p.CreditMc(Catalogue.SellPriceMc);
                return Remember(p, c.Function, reference, Reply.Of(200, new
                {
                    ok = true,
                    idempotent = false,
                    item_type = item,
                    mc_credited = Catalogue.SellPriceMc,
                    mc_pending_added = 0L,
                    mc_forfeited = 0L,
                    new_mc_balance = p.McBalance,
                }));
            }
            p.PayCc(Catalogue.SellPriceDust);
            return Remember(p, c.Function, reference, Reply.Of(200, new
            {
                ok = true,
                idempotent = false,
                item_type = item,
                new_mc_balance = p.McBalance,
                cc_credited = (float)(Catalogue.SellPriceDust / (double)Catalogue.DustPerCc),
                tx_signature = FakeTxSignature(),
                cc_credited_today_dust = p.CcCreditedTodayDust,
                cc_daily_cap_dust = 0L,
                cc_remaining_today_dust = 0L,
            }));
        }
    }
}
