/*
 * Wraps one request delegate into typed world boss calls and turns optional server pushes into
 * typed events. Call serializes the payload, awaits the reply, checks its code and deserializes
 * data into the result type. Failures become WbException, with negative codes marking client-side
 * or network failures. The round-completion and settlement helpers catch those negative-code
 * failures, ask Reconnect what the server recorded, and resubmit only when the server allows it.
 * Dispose makes later calls throw and stops push handling.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TorsaVia.Battle;
using Newtonsoft.Json;

namespace TorsaVia.WorldBoss
{
    /// <summary>
    /// 世界 Boss 客户端服务。
    /// </summary>
    public sealed class WorldBossClient : IDisposable
    {
        private readonly Func<int, string, Task<NetMsg>> request;
        private readonly NetClient wire;
        /// <summary>
        /// Op codes with a request in flight; a second call on the same op is rejected, not queued.
        /// </summary>
        private readonly HashSet<int> busy = new HashSet<int>();
        /// <summary>
        /// Energy requests are queued one at a time through this semaphore instead of being
        /// rejected like other ops.
        /// </summary>
        private readonly SemaphoreSlim energyChannel = new SemaphoreSlim(1, 1);
        private bool disposed;
        public event Action<WbStart> TeamStarted; public event Action<WbStatePush> StateChanged; public event Action<WbNotice> NoticeReceived; public event Action<WbEnergyPush> EnergyChanged; public event Action<WbMarkers> MarkersChanged;
        /// <summary>
        /// Server-adjusted Unix seconds: local UTC seconds plus the offset from the last reported
        /// server time.
        /// </summary>
        public double ClockOffset { get; private set; } public long Now { get { return (long)(DateTimeOffset.UtcNow.ToUnixTimeSeconds() + ClockOffset); } }
        /// <summary>
        /// Pushes arrive only when a NetClient is given; Dispose removes the same handler.
        /// </summary>
        public WorldBossClient(Func<int, string, Task<NetMsg>> send, NetClient client = null) { request = send; wire = client; if (wire != null) wire.OnServerPush += OnPush; }

        public async Task<T> Call<T>(int op, object payload = null)
        {
            if (disposed) throw new WbException(-1, "连接已关闭，请重新打开");
            if (op == (int)WbOp.Energy) await energyChannel.WaitAsync();
            else if (!busy.Add(op)) throw new WbException(-2, "请求处理中，请稍候");
            try {
                // Dispose may have run while this caller waited for the semaphore, so it is
                // checked again before sending.
                if (op == (int)WbOp.Energy && disposed) throw new WbException(-1, "账号已切换，请重新打开");
                NetMsg result = await request(op, JsonConvert.SerializeObject(payload ?? new object()));
                // Dispose during the await discards the reply, so a closed client never returns
                // data.
                if (disposed) throw new WbException(-1, "账号已切换，请重新打开");
                // A null reply maps to code -1, so it counts as a network failure for the recovery
                // helpers below.
                if (result == null || result.code != 0) throw new WbException(result == null ? -1 : result.code,
                    result == null || string.IsNullOrEmpty(result.msg) ? "网络无响应，请稍后查询结果" : result.msg);
                // Unparseable data becomes -3 rather than leaking the JSON exception.
                T value; try { value = JsonConvert.DeserializeObject<T>(result.data); } catch (Exception) { throw new WbException(-3, "服务器返回格式异常，请稍后重试"); }
                if (value == null) throw new WbException(-3, "服务器未返回结果");
                return value;
            } finally { if (op == (int)WbOp.Energy) energyChannel.Release(); else busy.Remove(op); }
        }
        /// <summary>
        /// Server 1000 with local 990 gives offset 10, so Now reads 10 seconds ahead; a zero or
        /// negative time keeps the old offset.
        /// </summary>
        private void SetClock(long serverTime) { if (serverTime > 0) ClockOffset = serverTime - DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }
        public async Task<WbActivity> Activity() { var r = await Call<WbActivity>((int)WbOp.Activity, new bd<long>(0)); SetClock(r.serverTime); return r; }
        public async Task<WbPersonal> Personal(long id) { var r = await Call<WbPersonal>((int)WbOp.Personal, new bd<long>(id)); SetClock(r.serverTime); return r; }
        /// <summary>
        /// Page 0 or below is sent as page 1, with 20 entries per page.
        /// </summary>
        public Task<WbRank> Rank(long id, int page) { return Call<WbRank>((int)WbOp.Rank, new be<long, int, int>(id, Math.Max(1, page), 20)); }
        public Task<WbHistory> History(int page) { return Call<WbHistory>((int)WbOp.History, new bf<int, int>(Math.Max(1, page), 10)); }
        public Task<WbDetail> Detail(long id) { return Call<WbDetail>((int)WbOp.Detail, new bd<long>(id)); }
        public Task<WbStart> Solo(long id) { return Call<WbStart>((int)WbOp.Solo, new bd<long>(id)); }
        public Task<WbStart> Team(long id, long teamId, long[] members) { return Call<WbStart>((int)WbOp.Team, new bg<long, long, long[]>(id, teamId, members)); }
        public Task<WbDamage> Damage(string id, int round, long damage) { return Damage(id, round, damage, 0); }
        /// <summary>
        /// Overloads fill hitSeq with 0 and the owner with the current session account.
        /// </summary>
        public Task<WbDamage> Damage(string id, int round, long damage, int hitSeq) { return Damage(id, round, damage, hitSeq, NetSession.AccountId); }
        public Task<WbDamage> Damage(string id, int round, long damage, int hitSeq, long owner) {
            var hit = new bj<int, long, long>(hitSeq, owner, damage);
            // Each call sends exactly one hit in the array.
            return Call<WbDamage>((int)WbOp.Damage, new bh<string, int, bj<int, long, long>[], string>(id, round, new[] { hit }, "core"));
        }
        public async Task<WbDamage> CompleteRound(string id, int round) {
            // The filter catches only non-WbException errors or negative codes; server rejections
            // with positive codes go straight to the caller.
            try { return await Call<WbDamage>((int)WbOp.Damage, new bk<string, int, bool>(id, round, true)); }
            catch (Exception ex) when (!(ex is WbException) || ((WbException)ex).Code < 0) {
                // 网络断开不等于服务器未入账。重连优先确认而非重复提交。
                WbReconnect state = await Reconnect(id);
                if (state.sessionId != id) throw new WbException(-3, "回合确认会话不符");
                // The server already counts this round (rounds >= round), so the result is rebuilt
                // from reconnect state; hp at or below zero means killed.
                if (state.rounds >= round) return new WbDamage { sessionDamage = state.confirmedDamage, ackedSeq = state.ackedSeq, curHp = state.bossCurHp, isKilled = state.bossCurHp <= 0 };
                // Resubmits only when canResume is explicitly true and the session isn't settled;
                // a null canResume falls through to the error.
                if (state.canResume == true && !state.settled) return await Call<WbDamage>((int)WbOp.Damage, new bk<string, int, bool>(id, round, true));
                throw new WbException(-3, "回合结果尚未确认，请重连后查询");
            }
        }
        /// <summary>
        /// The boss session is tracked for recovery before the request and confirmed only when the
        /// reply says settled.
        /// </summary>
        public async Task<WbEnd> End(string id, int rounds, long damage) { var tracked = BattleSettlementRecovery.TrackBoss(id, rounds, BattleDamageTally.SnapshotAccounts()); var r = await Call<WbEnd>((int)WbOp.End, tracked); if (r.settled) BattleSettlementRecovery.ConfirmBoss(id); return r; }
        public async Task<WbEnd> EndWithRecovery(string id, int rounds, long damage, long activityId) {
            try { return await End(id, rounds, damage); }
            catch (Exception ex) when (!(ex is WbException) || ((WbException)ex).Code < 0) {
                WbReconnect state = await Reconnect(id);
                // Recovery proceeds only if the server's confirmed damage equals the caller's
                // total, so no mismatched settlement is ever reported.
                if (state.sessionId != id || state.confirmedDamage != damage) throw new WbException(-3, "结算伤害尚未核对，请查询个人记录");
                // Already settled: personal totals are fetched to fill solo and team damage, and
                // replay marks the result as rebuilt, not newly granted.
                if (state.settled) { var personal = await Personal(activityId); BattleSettlementRecovery.ConfirmBoss(id); return new WbEnd { settled = true, replay = true, chestGranted = state.chestGranted, sessionDamage = state.confirmedDamage, rounds = state.rounds, isBossKilled = state.bossCurHp <= 0, soloDamage = personal.soloDamage, teamDamage = personal.teamDamage }; }
                if (!state.settled && state.canResume == true) return await End(id, rounds, damage);
                throw new WbException(-3, "结算结果尚未确认，未重新发奖，请查询个人记录和邮件");
            }
        }
        public Task<WbReconnect> Reconnect(string id) { return Call<WbReconnect>((int)WbOp.Reconnect, new bl<string>(id)); }
        /// <param name="count">开箱次数，只能为 1、5 或 10。</param>
        public Task<WbChest> Chest(int count, string reqId = null) {
            if (count != 1 && count != 5 && count != 10) throw new ArgumentOutOfRangeException("count");
            // A null reqId gets a fresh prefixed GUID; a caller-supplied reqId is sent unchanged.
            if (reqId == null) reqId = "oc-" + Guid.NewGuid().ToString("N");
            if (string.IsNullOrWhiteSpace(reqId)) throw new ArgumentException("开箱请求凭据无效");
            return Call<WbChest>((int)WbOp.Chest, new bn<int, string>(count, reqId));
        }
        public Task<WbPunishment> Punishment() { return Call<WbPunishment>((int)WbOp.Punishment, null); }
        public Task<WbMarkers> Markers() { return Call<WbMarkers>((int)WbOp.Markers, null); }
        /// <summary>
        /// Writes a marker through the same op as Markers and gets the updated marker set back.
        /// </summary>
        public Task<WbMarkers> Mark(int type, string targetId, int x, int y) { return Call<WbMarkers>((int)WbOp.Markers, new bo<int, string, int, int>(type, targetId, x, y)); }
        public async Task<WbCooldown> Cooldown() { var r = await Call<WbCooldown>((int)WbOp.Cooldown, null); SetClock(r.serverTime); return r; }
        public Task<WbRules> Rules() { return Call<WbRules>((int)WbOp.Rules, null); }
        internal void OnPush(NetMsg msg) {
            if (disposed || msg == null || msg.code != 0) return; try {
                // The vehicle skin op is checked before the switch and goes to a static handler
                // rather than an event.
                if (msg.op == (int)BattleOp.VehicleSkinRights) WorldBossVehicleSkins.RoomRights(JsonConvert.DeserializeObject<WbVehicleBattleRights>(msg.data));
                else switch (msg.op) {
                case (int)WbOp.Team: if (TeamStarted != null) TeamStarted(JsonConvert.DeserializeObject<WbStart>(msg.data)); break;
                case (int)WbOp.Markers: if (MarkersChanged != null) MarkersChanged(JsonConvert.DeserializeObject<WbMarkers>(msg.data)); break;
                case (int)WbPush.State: if (StateChanged != null) StateChanged(JsonConvert.DeserializeObject<WbStatePush>(msg.data)); break;
                case (int)WbPush.Notice: if (NoticeReceived != null) NoticeReceived(JsonConvert.DeserializeObject<WbNotice>(msg.data)); break;
                case (int)WbPush.Energy: if (EnergyChanged != null) EnergyChanged(JsonConvert.DeserializeObject<WbEnergyPush>(msg.data)); break; }
            } catch (Exception ex) { UnityEngine.Debug.LogWarning("[WorldBoss] 通知格式异常：" + ex.Message); }
        }
        /// <summary>
        /// Sets the flag first so in-flight calls see it after their awaits.
        /// </summary>
        public void Dispose() { disposed = true; if (wire != null) wire.OnServerPush -= OnPush; }
    }
}
