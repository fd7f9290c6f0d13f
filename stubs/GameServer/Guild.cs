// Part of the stand-in for the game's server: the guild endpoints (contracts, boss rewards, the G licence).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;

namespace GameServer
{
    public sealed partial class Server
    {
        // ── list-contracts ──

        private Reply ListContracts(Call c)
        {
            PlayerState p = c.Player;
            DateTime weekStart = WeekStart(c.Now);
            var stock = new Dictionary<string, int>(StringComparer.Ordinal);
            foreach (string key in Catalogue.ShopStockPerDay.Keys) stock[key] = p.ShopStock.TryGetValue(key, out int n) ? n : 0;
            bool restockPending = Catalogue.ShopStockPerDay.Any(kv => stock[kv.Key] < kv.Value);

            return Reply.Of(200, new
            {
                ok = true,
                contracts = Catalogue.Contracts,
                player_contracts = p.Contracts.Where(r => r.state == "booked").ToArray(),
                recent_completed = p.Contracts.Where(r => r.state == "completed")
                    .OrderByDescending(r => r.turned_in_at, StringComparer.Ordinal).Take(10).ToArray(),
                boss_kill_rewards = p.BossRewards.ToArray(),
                weekly_accepts = p.AcceptLog.Where(a => a.At >= weekStart).GroupBy(a => a.ContractKey)
                    .Select(g => new { contract_key = g.Key, accept_count = g.Count() }).ToArray(),
                guild_config = new
                {
                    daily_cap_cc = 0L,
                    cc_committed_today = p.CcCreditedTodayDust,
                    payout_tax_bps = 0,
                    utc_date = p.TodayUtc,
                    week_start_utc = weekStart.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                    cc_daily_cap_per_player = 0L,
                    cc_daily_cap_global = 0L,
                    cc_vault_max_days = 0,
                    cc_overcap_efficiency_pct = 0,
                    cc_global_committed_today = 0L,
                },
                player = new
                {
                    has_g_license = p.HasGLicense,
                    license_rank = p.LicenseRank,
                    g_license_grant_paid = p.GLicenseGrantPaid,
                    proving_quest_reward_paid = p.GLicenseGrantPaid,
                    proving_quest_complete = p.ProvingQuestComplete,
                    cc_credited_today_dust = p.CcCreditedTodayDust,
                    cc_pending_balance_dust = 0L,
                    cc_balance_dust = p.CcBalanceDust,
                },
                sample_inventory = p.Samples.Where(kv => kv.Value > 0).OrderBy(kv => kv.Key, StringComparer.Ordinal)
                    .Select(kv => new { item_id = kv.Key, count = kv.Value }).ToArray(),
                stat_gem = new
                {
                    last_reset_at = p.LastStatResetUtc == DateTime.MinValue ? null : Iso(p.LastStatResetUtc),
                    cooldown_seconds = Catalogue.StatGemCooldownSeconds,
                    server_now = Iso(c.Now),
                },
                shop_state = new
                {
                    stock,
                    restock_at = restockPending ? Iso(c.Now.Date.AddDays(1)) : null,
                },
            });
        }

        // Monday 00:00 UTC of the current ISO week.
        private static DateTime WeekStart(DateTime now)
        {
            int sinceMonday = ((int)now.DayOfWeek + 6) % 7;
            return DateTime.SpecifyKind(now.Date.AddDays(-sinceMonday), DateTimeKind.Utc);
        }

        // ── accept-contract ──

        private Reply AcceptContract(Call c)
        {
            PlayerState p = c.Player;
            string key = Str(c.Body, "contract_key");
            ContractTemplate t = Catalogue.FindContract(key);
            string reason = null;
            if (t == null) reason = "unknown_contract";
            else if (t.is_locked || !t.is_active) reason = "contract_locked";
            else if (!p.HasGLicense) reason = "no_license";
            else if (Catalogue.RankIndex(p.LicenseRank) < Catalogue.RankIndex(t.required_rank)) reason = "rank_too_low";
            else if (p.Contracts.Any(r => r.state == "booked" && r.contract_key == key)) reason = "already_active";
            else if (p.Contracts.Count(r => r.state == "booked") >= Catalogue.MaxActiveContracts) reason = "max_active_contracts";
            else if (p.AcceptLog.Count(a => a.ContractKey == key && a.At >= WeekStart(c.Now)) >= t.weekly_cap) reason = "weekly_cap_reached";
            else if (p.CcBalanceDust < t.accept_fee_dust) reason = "insufficient_cc";
            if (reason != null)
                return Reply.Of(422, new
                {
                    ok = false,
                    reason_code = reason,
                    need_rank = reason == "rank_too_low" ? t.required_rank : null,
                    balance_dust = p.CcBalanceDust,
                });

            p.CcTakenDust += t.accept_fee_dust;
            p.AcceptLog.Add(new AcceptEntry { ContractKey = key, At = c.Now });
            var row = new ContractRow
            {
                id = nextContractId++,
                contract_key = key,
                state = "booked",
                required_count = t.required_count,
                payout_dust = t.payout_dust,
                reserved_gross_dust = t.payout_dust,
                reserved_tax_dust = 0,
                accept_fee_paid_dust = t.accept_fee_dust,
                accepted_on_utc_date = p.TodayUtc,
                accepted_at = Iso(c.Now),
            };
            p.Contracts.Add(row);
            return Reply.Of(200, new
            {
                ok = true,
                reason_code = "booked",
                contract_id = row.id,
                reserved_gross_dust = row.reserved_gross_dust,
                reserved_tax_dust = 0L,
                accept_fee_dust = t.accept_fee_dust,
                payout_dust = t.payout_dust,
                new_balance_dust = p.CcBalanceDust,
                balance_dust = p.CcBalanceDust,
                committed_today = p.CcCreditedTodayDust,
                daily_cap = 0L,
                tx_signature = FakeTxSignature(),
                on_chain_pending = false,
                reconciliation_queued = false,
                refunded_dust = 0L,
                state = "booked",
                // The samples on hand already cover the contract: it can be turned in now.
                auto_completed = p.SampleCount(t.sample_item_id) >= t.required_count,
            });
        }

        // ── turn-in-contract ──

        private Reply TurnInContract(Call c)
        {
            PlayerState p = c.Player;
            long id = Long(c.Body, "contract_id") ?? 0;
            ContractRow row = p.Contracts.FirstOrDefault(r => r.id == id);
            if (row == null || row.state != "booked")
                return Reply.Of(422, new { ok = false, reason_code = "contract-not-accepted", contract_id = id });
            ContractTemplate t = Catalogue.FindContract(row.contract_key);
            string sample = t?.sample_item_id;
            if (sample == null || p.SampleCount(sample) < row.required_count)
                return Reply.Of(422, new { ok = false, reason_code = "insufficient-samples", contract_id = id, contract_key = row.contract_key });

            p.Samples[sample] = p.SampleCount(sample) - row.required_count;
            p.PayCc(row.payout_dust);
            row.state = "completed";
            row.payout_outcome = "paid";
            row.completed_at = row.turned_in_at = Iso(c.Now);
            return Reply.Of(200, new
            {
                ok = true,
                reason_code = "credited",
                contract_id = row.id,
                contract_key = row.contract_key,
                payout_dust = row.payout_dust,
                tax_dust = 0L,
                tx_signature = FakeTxSignature(),
                on_chain_pending = false,
                reconciliation_queued = false,
                payout_outcome = "paid",
                refund_dust = 0L,
                credited_today_dust = p.CcCreditedTodayDust,
            });
        }

        // ── abandon-contract ──

        private Reply AbandonContract(Call c)
        {
            PlayerState p = c.Player;
            long id = Long(c.Body, "contract_id") ?? 0;
            ContractRow row = p.Contracts.FirstOrDefault(r => r.id == id);
            string reason = row == null ? "not-found"
                : row.state == "abandoned" ? "already-abandoned"
                : row.state != "booked" ? "not-accepted"
                : null;
            if (reason != null) return Reply.Of(422, new { ok = false, reason_code = reason, contract_id = id });

            // The accept fee stays with the guild; the payout is never made.
            row.state = "abandoned";
            row.completed_at = Iso(c.Now);
            return Reply.Of(200, new
            {
                ok = true,
                reason_code = "abandoned",
                contract_id = row.id,
                abandon_kind = "forfeit_full",
                refunded_dust = 0L,
                forfeited_dust = row.accept_fee_paid_dust,
            });
        }

        // ── claim-boss-rewards ──

        // Each boss wave (every 5th) pays once per wallet, the first time a submitted run reached it.
        private Reply ClaimBossRewards(Call c)
        {
            PlayerState p = c.Player;
            string runId = Str(c.Body, "run_id");
            JsonElement waves = Child(c.Body, "waves", JsonValueKind.Array);
            if (string.IsNullOrEmpty(runId) || waves.ValueKind != JsonValueKind.Array)
                return Reply.Of(422, new { ok = false, reason_code = "invalid_request", error = "run_id and waves are required", run_id = runId });
            if (!p.StartedRuns.TryGetValue(runId, out StartedRun started))
                return Reply.Of(422, new { ok = false, reason_code = "unknown_run", error = "no such run for this wallet", run_id = runId });
            if (!started.Submitted)
                return Reply.Of(422, new { ok = false, reason_code = "run_in_progress", error = "the run has not been submitted", run_id = runId });
            RunRow run = p.Runs.First(r => r.run_id == runId);

            var paid = new List<object>();
            var skipped = new List<object>();
            long total = 0;
            var seen = new HashSet<int>();
            foreach (JsonElement w in waves.EnumerateArray())
            {
                if (w.ValueKind != JsonValueKind.Number || !w.TryGetInt32(out int wave) || !seen.Add(wave)) continue;
                if (wave <= 0 || wave % Catalogue.BossWaveEvery != 0 || wave > run.wave_reached)
                {
                    skipped.Add(new { wave, reason_code = "no_source_or_payout" });
                    continue;
                }
                if (p.BossRewards.Any(r => r.wave == wave && r.status == "completed"))
                {
                    skipped.Add(new { wave, reason_code = "already_paid" });
                    continue;
                }
                long dust = wave * Catalogue.BossRewardDustPerWave;
                string tx = FakeTxSignature();
                p.PayCc(dust);
                p.BossRewards.RemoveAll(r => r.wave == wave && r.status != "completed");
                p.BossRewards.Add(new BossRewardRow
                {
                    wave = wave,
                    ccore_amount_dust = dust,
                    status = "completed",
                    paid_at = Iso(c.Now),
                    tx_signature = tx,
                    run_id = runId,
                });
                paid.Add(new { wave, amount_dust = dust, tx_signature = tx });
                total += dust;
            }
            return Reply.Of(200, new
            {
                ok = true,
                run_id = runId,
                paid,
                skipped,
                failed = new object[0],
                summary = new { paid_count = paid.Count, skipped_count = skipped.Count, failed_count = 0, total_paid_dust = total },
            });
        }

        // ── claim-g-license ──

        private Reply ClaimGLicense(Call c)
        {
            PlayerState p = c.Player;
            if (p.HasGLicense)
                return Reply.Of(422, new { ok = false, reason_code = "already_claimed", g_license = true, license_rank = p.LicenseRank, retry_safe = false });
            if (!p.ProvingQuestComplete)
                return Reply.Of(422, new { ok = false, reason_code = "proving_quest_incomplete", g_license = false, retry_safe = false });
            p.HasGLicense = true;
            p.LicenseRank = Catalogue.Ranks[0];
            p.GLicenseGrantPaid = true;
            p.PayCc(Catalogue.GLicenseGrantDust);
            return Reply.Of(200, new
            {
                ok = true,
                reason_code = "success",
                grant_dust = Catalogue.GLicenseGrantDust,
                g_license = true,
                license_rank = p.LicenseRank,
                tx_signature = FakeTxSignature(),
                on_chain_pending = false,
                retry_safe = false,
            });
        }
    }
}
