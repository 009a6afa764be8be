/*
 * Runs one account's world-boss online features: treasure digging, skin equipping, vehicle skins
 * and lotteries, ammo requests, energy-shadow investigations and battles, chests and other
 * activity actions. Most mutations first store a pending request with a fresh request id in the
 * journal and save it before the network call, so after a failure or restart the same id can be
 * sent again or queried; a WbException with a positive code drops that record, and other codes
 * keep it. Guard runs around awaits so that results arriving after Dispose or an account switch
 * throw instead of being applied. Refresh reads treasure, skins, energy and shadows in that order,
 * and AcceptEnergy and AcceptShadows pass server state on to the save and to static helper
 * classes. The working and preparing flags keep user mutations from overlapping, and a semaphore
 * keeps vehicle requests to one at a time.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace TorsaVia.WorldBoss
{
    public sealed class WorldBossOnlineServices : IDisposable
    {
        /// <summary>
        /// Together with the fixture flag and ActivityRulesReady, these flags let interactions and
        /// digging go ahead; they are only read here.
        /// </summary>
        internal static readonly bool TreasureDeliveryVerified;
        internal static readonly bool EnergyInteractionsVerified;
        /// <summary>
        /// Copied from the constructor's fixtureMutations argument; it bypasses the readiness
        /// checks in InteractionsReady, Dig and RecoverTreasure.
        /// </summary>
        private readonly bool testMutations;
        readonly WorldBossOnlineApi api;
        readonly long account;
        /// <summary>
        /// Caller-supplied liveness test; Live combines it with the disposed flag, so it decides
        /// whether Guard throws.
        /// </summary>
        readonly Func<bool> stillCurrent;
        readonly SavePlayer save;
        /// <summary>
        /// Passed to the reward and bag helpers so they can persist the save after changing it; it
        /// is invoked with ?., so null is tolerated.
        /// </summary>
        readonly System.Action checkpoint;
        /// <summary>
        /// Holds pending requests that must survive a restart; the constructor requires its
        /// State.account to equal the owner.
        /// </summary>
        readonly WorldBossRequestJournal journal;
        /// <summary>
        /// Cached in-flight energy read, so overlapping callers await one request instead of
        /// sending several.
        /// </summary>
        Task<WbEnergy> energyRead;
        bool disposed;
        /// <summary>
        /// Set by user-facing mutations. Dig, Equip and Contribute return silently while it is set,
        /// while Poying, OpenChests and TestAction throw.
        /// </summary>
        bool working;
        /// <summary>
        /// Kept separate from working because PrepareInvestigation can call Contribute, which takes
        /// the working flag itself.
        /// </summary>
        bool preparing;
        /// <summary>
        /// Allows one vehicle-skin or lottery request at a time (initial and maximum count 1).
        /// </summary>
        readonly SemaphoreSlim vehicleChannel = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Guard runs before sending and again after the reply while the semaphore is still held;
        /// the finally releases it even when send or Guard throws.
        /// </summary>
        async Task<T> VehicleRequest<T>(Func<Task<T>> send)
        {
            await vehicleChannel.WaitAsync();
            try
            {
                Guard();
                var r = await send();
                Guard();
                return r;
            }
            finally
            {
                vehicleChannel.Release();
            }
        }
        /// <summary>
        /// Throws code -3 unless the receipt is ok, has version 1, and matches this account, the
        /// session's server id and the requested pool. An attached inventory is published to
        /// WorldBossVehicleSkins and stored locally.
        /// </summary>
        public async Task<WbSkinLotteryState> SkinLottery(string pool, string action = "lottery-query",
            string reqId = "", int count = 1, int pay = 1, string policyVersion = "")
        {
            Guard();
            var r = await VehicleRequest(() => api.SkinLottery(pool, action, reqId, count, pay, policyVersion));
            Guard();
            if (r == null || !r.ok || r.version != 1 || r.ownerAccountId != account
                || r.ownerZone != NetSession.ServerId || r.pool != pool)
                throw new WbException(-3, "抽奖回执不匹配");
            // For a draw, a missing or empty result list, or any result without a name, throws
            // before the inventory is applied, so nothing from an incomplete receipt is stored.
            if (action == "lottery-draw" && (r.results == null || r.results.Length == 0
                || r.results.Any(x => x == null || string.IsNullOrWhiteSpace(x.name))))
                throw new WbException(-3, "抽奖明细尚未同步，请重试确认原请求；不会重复扣钻");
            if (r.inventory != null)
            {
                WorldBossVehicleSkins.Accept(account, r.inventory);
                VehicleSkins = r.inventory;
            }
            return r;
        }
        public async Task RefreshVehicleSkins()
        {
            Guard();
            // A plain query sends empty strings for the request id, skin, tank, material and
            // policy fields.
            var inventory = await VehicleRequest(() => api.VehicleSkins("query", "", "", "", "", ""));
            Guard();
            WorldBossVehicleSkins.Accept(account, inventory);
            VehicleSkins = inventory;
        }
        public async Task<WbVehicleSkins> ChangeVehicleSkin(string action, string reqId, string skin,
            string tank, string material, string mergePolicyVersion = "")
        {
            Guard();
            var inventory = await VehicleRequest(() => api.VehicleSkins(action, reqId, skin, tank,
                material, mergePolicyVersion));
            Guard();
            WorldBossVehicleSkins.Accept(account, inventory);
            VehicleSkins = inventory;
            return inventory;
        }
        public bool InvestigationRecovered { get; private set; }
        public bool TestProfile { get { return false; } }
        /// <summary>
        /// True only when energy reports storyFlowVersion 3 or higher, exactly five thresholds that
        /// are all positive, and exactly seven non-null bag items. TestAction and OpenChests
        /// require it, and CompleteEnergyBattle and ConfirmInvestigation return early when it
        /// holds.
        /// </summary>
        public bool ActivityRulesReady
        {
            get
            {
                return Energy != null && Energy.storyFlowVersion >= 3
                    && Energy.personalThresholds != null
                    && Energy.personalThresholds.Length == 5
                    && Energy.bagItems != null && Energy.bagItems.Length == 7
                    && Energy.bagItems.All(x => x != null)
                    && Energy.personalThresholds.All(x => x > 0);
            }
        }
        /// <summary>
        /// Requires energy with open 1 and stage 2, plus a shadows snapshot from the same session.
        /// </summary>
        bool StandardEnergyReady
        {
            get
            {
                return Energy != null && Energy.open == 1 && Energy.stage == 2
                    && Shadows != null && Energy.sessionId == Shadows.sessionId;
            }
        }
        /// <summary>
        /// Any one of the four conditions is enough; Contribute refuses to run without one.
        /// </summary>
        public bool InteractionsReady
        {
            get { return testMutations || EnergyInteractionsVerified || ActivityRulesReady || StandardEnergyReady; }
        }
        /// <summary>
        /// Treasure, Inventory, VehicleSkins, Energy and Shadows are last-accepted server
        /// snapshots. Energy is replaced by AcceptEnergy but changed in place by EnergyPush and
        /// ApplyEnergyReceipt.
        /// </summary>
        public WbTreasureStatus Treasure { get; private set; }
        public WbSkinInventory Inventory { get; private set; }
        public WbVehicleSkins VehicleSkins { get; private set; }
        public WbEnergy Energy { get; private set; }
        public WbEnergyShadows Shadows { get; private set; }
        string message = "";
        public string Message
        {
            get { return message; }
            // Each assigned text goes through PlayerText, so the stored message can differ from
            // the one assigned.
            private set { message = WorldBossPhaseTwoRules.PlayerText(value); }
        }
        public string PendingSkin
        {
            // Non-empty only while a skin mutation waits in the journal; Equip also uses it as
            // exception text.
            get { return journal.State.skin != null ? "皮肤操作结果待确认，请刷新查询" : ""; }
        }
        /// <summary>
        /// Set only when the constructor gets publish = true, and cleared by Dispose only while it
        /// still points at this instance.
        /// </summary>
        public static WorldBossOnlineServices Current { get; private set; }
        public bool Live { get { return !disposed && stillCurrent(); } }
        public bool Working { get { return working; } }
        public WorldBossOnlineServices(WorldBossClient wire, long owner, SavePlayer player,
            WorldBossRequestJournal requests, Func<bool> current, System.Action persist,
            bool publish = false, bool fixtureMutations = false)
        {
            testMutations = fixtureMutations;
            api = new WorldBossOnlineApi(wire); account = owner; save = player; stillCurrent = current;
            checkpoint = persist; journal = requests;
            // The owner must be positive, the player non-null, and the journal must belong to the
            // same account; the fields are assigned before this check.
            if (owner <= 0 || player == null || requests.State.account != owner) throw new ArgumentException("账号状态不完整");
            if (publish) Current = this;
        }
        /// <summary>
        /// Code -1 marks a result that was discarded because the instance is no longer live.
        /// </summary>
        void Guard() { if (!Live) throw new WbException(-1, "账号已切换，本次结果未写入"); }
        Task refresh;
        /// <summary>
        /// Coalesces calls: a call made while an earlier refresh runs gets that task back. If the
        /// running task is a background refresh, ammo is skipped for this call too.
        /// </summary>
        public Task Refresh() { Guard(); if (refresh == null || refresh.IsCompleted) refresh = RefreshCore(false); return refresh; }
        // Refreshes everything except the ammo state.
        public Task RefreshBackground() { Guard(); if (refresh == null || refresh.IsCompleted) refresh = RefreshCore(false, false); return refresh; }
        /// <summary>
        /// Shadows are read after energy because AcceptShadows rejects a session that differs from
        /// Energy. ownsMutationGate is true when the caller (TestAction) already holds working, so
        /// PoyingCore is called directly; Poying would throw on the flag.
        /// </summary>
        async Task RefreshCore(bool ownsMutationGate, bool includeAmmo = true)
        {
            Guard();
            var t = await api.TreasureStatus(90, 15);
            Guard(); Treasure = t;
            // A pending dig is recovered without retry here, so a refresh only queries for the
            // result and never re-sends the dig.
            if (!string.IsNullOrEmpty(journal.State.treasureRequest)) await RecoverTreasure();
            await RefreshSkins();
            var e = await ReadEnergy();
            Guard();
            AcceptEnergy(e);
            // Runs after AcceptEnergy because recovery compares the pending shadow key against
            // Energy.sessionId.
            await RecoverEnergyReceipt(); Guard();
            var s = await ReadShadows();
            Guard(); AcceptShadows(s);
            // A pending ammo request is replayed even on a background refresh; every ammo step
            // requires ActivityRulesReady.
            if ((includeAmmo || journal.State.poying != null) && ActivityRulesReady)
            {
                if (ownsMutationGate) await PoyingCore();
                else await Poying();
                Guard();
            }
        }
        /// <summary>
        /// Public entry that takes the working flag and throws -2 instead of waiting when another
        /// mutation is running.
        /// </summary>
        public async Task<WbPoyingState> Poying(string action = "ammo-state", string item = "",
            int count = 1, string battle = "", long targetOwner = 0, string requestId = null)
        {
            Guard();
            if (working) throw new WbException(-2, "操作正在处理中，请稍后重试");
            working = true;
            try { return await PoyingCore(action, item, count, battle, targetOwner, requestId); }
            finally { working = false; }
        }
        async Task<WbPoyingState> PoyingCore(string action = "ammo-state", string item = "",
            int count = 1, string battle = "", long targetOwner = 0, string requestId = null)
        {
            // A journaled ammo request is settled first. A different mutating call is rejected
            // until then, while a matching call replays the stored request instead of building a
            // new one. An "ammo-state" query replays it and then continues to fetch fresh state.
            if (journal.State.poying != null)
            {
                var old = journal.State.poying;
                if (action != "ammo-state"
                    && (old.action != action || old.itemId != item || old.count != count
                        || old.battleId != battle || old.ownerAccountId != (targetOwner > 0 ? targetOwner : account)))
                    throw new WbException(-1, "上次破影弹操作待确认，请先刷新");
                WbPoyingState stored;
                try { stored = await api.Poying(old); Guard(); }
                catch (WbException ex)
                {
                    // A positive error code means the stored request will not be retried, so it is
                    // dropped; other codes keep it for the next call.
                    if (ex.Code > 0) { journal.State.poying = null; journal.Save(); }
                    throw;
                }
                if (stored.ownerAccountId != old.ownerAccountId) throw new WbException(-3, "弹药回执账号不符");
                WorldBossPoyingWallet.Accept(stored);
                journal.State.poying = null; journal.Save();
                // For a repeated mutating call, the replayed receipt is the answer, so no second
                // request is sent.
                if (action != "ammo-state") return stored;
            }
            // The owner falls back to this account when targetOwner is 0 or negative. The request
            // id is "pa-" plus 32 hex digits unless the caller supplies one.
            var req = new WbPoyingRequest { action = action, itemId = item, count = count, battleId = battle,
                ownerAccountId = targetOwner > 0 ? targetOwner : account,
                reqId = requestId ?? "pa-" + Guid.NewGuid().ToString("N") };
            // Only mutating actions are journaled. If saving fails, the in-memory record is rolled
            // back so memory and disk agree.
            if (action != "ammo-state")
            {
                journal.State.poying = req;
                try { journal.Save(); }
                catch { journal.State.poying = null; throw; }
            }
            WbPoyingState r;
            try { r = await api.Poying(req); Guard(); }
            catch (WbException ex)
            {
                if (ex.Code > 0 && journal.State.poying != null)
                { journal.State.poying = null; journal.Save(); }
                throw;
            }
            // An owner mismatch throws -3 but keeps the journal record, so the next call replays
            // the same request.
            if (r.ownerAccountId != req.ownerAccountId)
                throw new WbException(-3, "弹药回执账号不符");
            WorldBossPoyingWallet.Accept(r);
            if (action != "ammo-state") { journal.State.poying = null; journal.Save(); }
            return r;
        }
        /// <summary>
        /// A completed task is replaced, so each read that starts after the previous one finished
        /// reaches the server again.
        /// </summary>
        Task<WbEnergy> ReadEnergy()
        {
            Guard();
            if (energyRead == null || energyRead.IsCompleted) energyRead = api.Energy();
            return energyRead;
        }
        Task<WbEnergyShadows> shadowRead;
        Task<WbSkinInventory> skinRead;
        Task<WbEnergyShadows> ReadShadows()
        {
            Guard();
            if (shadowRead == null || shadowRead.IsCompleted) shadowRead = api.Shadows();
            return shadowRead;
        }
        /// <summary>
        /// Uses the same coalescing as ReadEnergy. Vehicle skins are refreshed only when the
        /// feature is enabled and the inventory object changed.
        /// </summary>
        public async Task RefreshSkins()
        {
            Guard();
            if (skinRead == null || skinRead.IsCompleted) skinRead = api.Skins();
            var inventory = await skinRead;
            Guard();
            // When the shared task's result was already applied by another caller, the same
            // instance comes back and is not applied twice.
            if (object.ReferenceEquals(Inventory, inventory)) return;
            Inventory = inventory;
            AcceptInventory();
            if (WorldBossVehicleSkins.Enabled) await RefreshVehicleSkins();
        }
        /// <summary>
        /// titles = true skips the skin read and only refreshes energy.
        /// </summary>
        public async Task RefreshCosmetics(bool titles)
        {
            Guard();
            if (!titles) await RefreshSkins();
            var e = await ReadEnergy();
            Guard();
            AcceptEnergy(e);
        }

        /// <summary>
        /// A null receipt throws -3, and the same instance is not applied twice. The helpers then
        /// receive it in a fixed order; the prelude step checkpoints only when Apply reports a
        /// change.
        /// </summary>
        void AcceptEnergy(WbEnergy energy)
        {
            Guard();
            if (energy == null) throw new WbException(-3, "能量回执为空，请重试");
            if (ReferenceEquals(Energy, energy)) return;
            Energy = energy;
            if (WorldBossPreludeInventory.Apply(save, energy.storyFlowVersion, energy.inventoryRevision,
                energy.bagItems, energy.grantedInstances)) checkpoint?.Invoke();
            WorldBossRewardBag.Accept(save, energy, checkpoint);
            WorldBossActivityRewards.Accept(account, energy);
            WorldBossPhaseTwoBag.Accept(account, save, energy, checkpoint);
            WorldBossPhaseTwoQuest.Accept(save, energy, checkpoint);
        }
        public async Task RefreshEnergyPoints()
        {
            Guard();
            var e = await ReadEnergy(); Guard(); AcceptEnergy(e);
            await RecoverEnergyReceipt(); Guard();
            var s = await ReadShadows(); Guard(); AcceptShadows(s);
        }
        Task energyDisplayRead;
        /// <summary>
        /// Concurrent display refreshes share one task until it completes.
        /// </summary>
        public Task RefreshEnergyDisplay()
        {
            Guard();
            if (energyDisplayRead == null || energyDisplayRead.IsCompleted)
                energyDisplayRead = ReadEnergyDisplay();
            return energyDisplayRead;
        }
        async Task ReadEnergyDisplay()
        {
            var state = await ReadEnergy(); Guard(); AcceptEnergy(state);
            await RecoverEnergyReceipt(); Guard();
        }
        /// <summary>
        /// If the journal holds an unfinished "hidden" action for the same shadow key and index, it
        /// is resumed even though the point may no longer be listed. Otherwise the point must match
        /// a current hidden entry on key, index, map and coordinates.
        /// </summary>
        public async Task InvestigateHidden(WbEnergyHidden point)
        {
            Guard();
            var pending = journal.State.testAction;
            bool resume = point != null && pending != null && pending.action == "hidden"
                && pending.shadowKey == point.shadowKey && pending.index == point.index;
            if (point == null || (!resume && !(Shadows?.hidden ?? new WbEnergyHidden[0]).Any(h => h != null
                && h.shadowKey == point.shadowKey && h.index == point.index && h.mapId == point.mapId
                && h.x == point.x && h.y == point.y)))
                throw new WbException(-3, "残念位置已变化或已领取，请重新探测");
            await TestAction("hidden", point.shadowKey, point.index);
        }
        /// <summary>
        /// A pending skin change counts as confirmed only when the inventory is open and shows the
        /// expected state. For op 101 (equip) the skin needs state 1 and the pending weapon; for
        /// the other op it needs state 0 and no weapon.
        /// </summary>
        void AcceptInventory()
        {
            WorldBossRewards.ReplaceInventoryFromServer(account, Inventory);
            var pending = journal.State.skin;
            if (pending == null || Inventory == null || Inventory.open != 1) return;
            var skin = (Inventory.skins ?? new WbSkin[0]).FirstOrDefault(s => s != null && s.skinInstanceId == pending.skinId);
            if (skin != null && (pending.op == 101 ? skin.state == 1 && skin.weaponInstanceId == pending.weaponId
                : skin.state == 0 && string.IsNullOrEmpty(skin.weaponInstanceId)))
            { journal.State.skin = null; journal.Save(); Message = "皮肤操作已确认"; }
        }
        /// <summary>
        /// A session change clears the used and gone sets. A shadow whose generation changed or was
        /// first seen is dropped from both sets. Example: key k sits in usedShadows at generation
        /// 2; a snapshot with generation 3 removes it, so it can be investigated again.
        /// </summary>
        void AcceptShadows(WbEnergyShadows value)
        {
            if (value == null || Energy == null || value.sessionId != Energy.sessionId)
                throw new WbException(-3, "能量与残影场次不一致");
            if (journal.State.energySession != value.sessionId)
            { journal.State.energySession = value.sessionId; journal.State.usedShadows.Clear(); journal.State.goneShadows.Clear(); }
            foreach (var s in value.shadows ?? new WbEnergyShadow[0])
                if (s != null && !string.IsNullOrEmpty(s.shadowKey))
                {
                    if (s.generation >= 0)
                    {
                        int oldGeneration;
                        if (!journal.State.shadowGenerations.TryGetValue(s.shadowKey, out oldGeneration)
                            || oldGeneration != s.generation)
                        { journal.State.usedShadows.Remove(s.shadowKey); journal.State.goneShadows.Remove(s.shadowKey); }
                        journal.State.shadowGenerations[s.shadowKey] = s.generation;
                    }
                    // A non-zero state marks the shadow gone. A return to state 0 clears both
                    // marks, so a reappearing shadow is usable again.
                    if (s.state != 0 && !journal.State.goneShadows.Contains(s.shadowKey)) journal.State.goneShadows.Add(s.shadowKey);
                    if (s.state == 0 && journal.State.goneShadows.Contains(s.shadowKey))
                    { journal.State.goneShadows.Remove(s.shadowKey); journal.State.usedShadows.Remove(s.shadowKey); }
                }
            Shadows = value; journal.Save();
        }
        /// <summary>
        /// Pushes for another session, pushes with negative energy, and pushes arriving when not
        /// live are ignored. Fields are updated in place, so the Energy reference does not change.
        /// </summary>
        public void EnergyPush(WbEnergyPush push)
        {
            if (!Live || push == null || Energy == null || push.sessionId != Energy.sessionId) return;
            if (push.energy < 0 || push.fullEnergy < 0) return;
            Energy.energy = push.energy; Energy.fullEnergy = push.fullEnergy; Energy.percent = push.percent;
            Energy.bossSummoned = push.bossSummoned; Energy.bossId = push.bossId;
        }
        /// <summary>
        /// The treasure status is re-read first. A journaled dig goes to RecoverTreasure with
        /// retry, so it is never replaced by a new request id.
        /// </summary>
        public async Task Dig()
        {
            Guard();
            if (working) return;
            working = true;
            try
            {
                Treasure = await api.TreasureStatus(90, 15);
                Guard();
                if (!string.IsNullOrEmpty(journal.State.treasureRequest)) { await RecoverTreasure(true); return; }
                if (Treasure.open != 1 || Treasure.claimed != 0 || Treasure.canDig != 1)
                    throw new WbException(Treasure.reasonCode, Treasure.reasonText ?? "暂不可挖掘");
                if (Treasure.gridX != 90 || Treasure.gridY != 15 || Treasure.costMapNum != 1
                    || Treasure.costShovelNum != 1 || string.IsNullOrEmpty(Treasure.rewardItemId))
                    throw new WbException(-3, "寻宝配置尚未对齐");
                if (!TreasureDeliveryVerified && !testMutations && !ActivityRulesReady)
                    throw new WbException(-3, "活动信息尚未同步，请刷新后重试");
                var req = journal.TreasureRequest(); WbTreasureReceipt receipt;
                // A positive error code clears the stored treasure request; other failures keep it
                // for RecoverTreasure.
                try { receipt = await api.Dig(req, Treasure.mapId, Treasure.gridX, Treasure.gridY); }
                catch (WbException ex) { if (ex.Code > 0) { Guard(); journal.ClearTreasure(); } throw; }
                Guard();
                ApplyTreasure(receipt, req);
            }
            finally { working = false; }
        }
        /// <summary>
        /// Looks up the stored request id. If no result is found and retry is allowed while the
        /// treasure is still open, unclaimed and diggable, the dig is sent again with the same id;
        /// otherwise only a message is set and the id stays.
        /// </summary>
        public async Task RecoverTreasure(bool retry = false)
        {
            Guard();
            string req = journal.State.treasureRequest;
            if (string.IsNullOrEmpty(req)) return;
            var r = await api.TreasureResult(req); Guard();
            if (!r.found)
            {
                if (!retry || Treasure == null || Treasure.open != 1 || Treasure.claimed != 0
                    || Treasure.canDig != 1 || (!TreasureDeliveryVerified && !testMutations && !ActivityRulesReady))
                { Message = "上次寻宝尚未查到结果，请稍后刷新；原请求编号已保留"; return; }
                journal.Save();
                r = await api.Dig(req, Treasure.mapId, Treasure.gridX, Treasure.gridY);
                Guard();
            }
            ApplyTreasure(r, req);
        }
        /// <summary>
        /// Marks the cached status claimed and not diggable, so the UI updates without another
        /// status read.
        /// </summary>
        void ApplyTreasure(WbTreasureReceipt receipt, string req)
        {
            Guard();
            WorldBossReceiptCheckpoint.ApplyTreasure(save, Treasure, receipt, req, checkpoint);
            journal.ClearTreasure();
            Treasure.claimed = 1; Treasure.canDig = 0;
            Message = "挖掘成功，奖励已发到邮箱，请领取。";
        }
        /// <summary>
        /// Skins are refreshed first so that AcceptInventory can confirm an older pending change.
        /// Any skin change still pending blocks a new one.
        /// </summary>
        public async Task Equip(string skinId, string weaponId, bool unequip = false)
        {
            Guard();
            if (working) return;
            working = true;
            try
            {
                await RefreshSkins(); Guard();
                if (journal.State.skin != null) throw new WbException(-1, PendingSkin);
                if (Inventory.open != 1) throw new WbException(1511, "皮肤功能尚未开放");
                var skin = (Inventory.skins ?? new WbSkin[0]).SingleOrDefault(s => s != null && s.skinInstanceId == skinId);
                // The skin must be a single non-null entry of item skin_boss_01. For equipping,
                // the weapon id must also appear in the inventory's cannons.
                if (skin == null || skin.itemId != "skin_boss_01" || (!unequip && !(Inventory.cannons ?? new string[0]).Contains(weaponId)))
                    throw new WbException(-3, "皮肤或815炮已变化，请刷新");
                if (unequip && skin.state != 1)
                    throw new WbException(-3, "这份皮肤尚未装备");
                // Op 102 means unequip and 101 means equip; AcceptInventory uses the same codes to
                // confirm. The record is saved before the request is sent.
                var pending = new WbPendingMutation
                {
                    op = unequip ? 102 : 101,
                    reqId = "sk-" + Guid.NewGuid().ToString("N"), skinId = skinId, weaponId = weaponId
                };
                journal.State.skin = pending;
                try { journal.Save(); }
                catch { journal.State.skin = null; throw; }
                WbSkinReceipt receipt;
                try { var q = unequip ? api.Unequip(pending.reqId, skinId) : api.Equip(pending.reqId, skinId, weaponId); receipt = await q; }
                catch (WbException ex) { if (ex.Code > 0) { Guard(); journal.State.skin = null; journal.Save(); } throw; }
                Guard();
                if (!receipt.ok) throw new WbException(-3, "皮肤操作未确认，请刷新查询");
                // After an ok receipt the inventory is read again. If AcceptInventory did not
                // clear the pending record, the change is reported as unconfirmed.
                await RefreshSkins(); Guard();
                if (journal.State.skin != null) throw new WbException(-3, PendingSkin);
                var e = await ReadEnergy(); Guard(); AcceptEnergy(e);
                Message = unequip ? "已卸下皮肤" : "已装备皮肤";
            }
            finally { working = false; }
        }
        /// <summary>
        /// The key prefix before the first colon must equal the energy session id: with session 42,
        /// key "42:7" passes and "41:7" fails. The snapshot must hold exactly one entry with that
        /// key, matching type, state, position and generation, and the key must not be in
        /// usedShadows.
        /// </summary>
        public bool CanInvestigate(WbEnergyShadow shadow)
        {
            if (!Live || Energy == null || Shadows == null || Energy.open != 1
                || Energy.canInvestigate != 1 || shadow == null || Shadows.sessionId != Energy.sessionId
                || shadow.state != 0 || (shadow.type != 1 && shadow.type != 2)
                || !string.Equals((shadow.shadowKey ?? "").Split(':').FirstOrDefault(),
                    Energy.sessionId.ToString(), StringComparison.Ordinal))
                return false;
            var matches = (Shadows.shadows ?? new WbEnergyShadow[0])
                .Where(s => s != null && s.shadowKey == shadow.shadowKey).ToArray();
            return matches.Length == 1 && matches[0].type == shadow.type && matches[0].state == 0
                && matches[0].mapId == shadow.mapId && matches[0].x == shadow.x && matches[0].y == shadow.y
                && matches[0].generation == shadow.generation
                && !journal.State.usedShadows.Contains(shadow.shadowKey);
        }
        /// <summary>
        /// The shadow must be investigable and interactions ready. A pending contribution for a
        /// different shadow, type or outcome blocks the call, while a matching one is re-sent with
        /// its original request id and ticket.
        /// </summary>
        public async Task Contribute(WbEnergyShadow shadow, bool won)
        {
            Guard();
            if (working) return;
            working = true;
            try
            {
                if (!CanInvestigate(shadow)) throw new WbException(-3, "残影已变化或已调查，请等待刷新");
                if (!InteractionsReady) throw new WbException(-3, "残影调查正在联调，请稍后再来");
                var pending = journal.State.energy;
                if (pending != null && (pending.shadowKey != shadow.shadowKey || pending.shadowType != shadow.type || pending.win != won))
                    throw new WbException(-1, "上次调查结果待确认，请先查询，不可重复调查其他残影");
                if (pending == null)
                {
                    // Under either rule set, a new contribution needs a stored investigation
                    // ticket for this same shadow.
                    if ((ActivityRulesReady || StandardEnergyReady) && (journal.State.investigation?.shadowKey != shadow.shadowKey
                        || string.IsNullOrEmpty(journal.State.investigation.ticket)))
                        throw new WbException(-3, "本次调查尚未取得服务端凭据，请重新调查");
                    pending = new WbPendingMutation { op = 105, reqId = "eg-" + Guid.NewGuid().ToString("N"),
                        shadowKey = shadow.shadowKey, shadowType = shadow.type, win = won,
                        ticket = journal.State.investigation?.ticket };
                    journal.State.energy = pending;
                    try { journal.Save(); }
                    catch { journal.State.energy = null; throw; }
                }
                journal.Save();
                WbEnergyReceipt result;
                try { result = await api.Contribute(pending.reqId, shadow, pending.win, pending.ticket); }
                catch (WbException ex) { if (ex.Code > 0) { Guard(); journal.State.energy = null;
                        ClearInvestigation(); journal.Save(); } throw; }
                ApplyEnergyReceipt(shadow, pending, result);
            } finally { working = false; }
        }
        /// <summary>
        /// Rejects incomplete receipts. A lost type-2 battle must grant neither energy nor
        /// experience, and under ActivityRulesReady experience is accepted only as exactly 100 for
        /// a won type-2 battle. After that the shadow is marked used, the pending records are
        /// cleared and the energy figures are copied.
        /// </summary>
        void ApplyEnergyReceipt(WbEnergyShadow shadow, WbPendingMutation pending, WbEnergyReceipt r)
        {
            Guard();
            if (!r.ok || r.gain < 0 || r.energy < 0)
                throw new WbException(-3, "能量结算回执不完整，请刷新");
            if (shadow.type == 2 && !pending.win && (r.gain != 0 || r.expGranted != 0))
                throw new WbException(-3, "战败不应获得能量或经验，请核对结算回执");
            if (ActivityRulesReady && r.expGranted > 0)
            {
                if (shadow.type != 2 || !pending.win || r.expGranted != 100)
                    throw new WbException(-3, "残影经验与配置不符");
                WorldBossReceiptCheckpoint.ApplyExperience(
                    save, new DzResult { ok = true, expGranted = r.expGranted }, pending.ticket, checkpoint);
            }
            // A lost type-2 battle does not use up the shadow, so it can be challenged again.
            if ((shadow.type != 2 || pending.win) && !journal.State.usedShadows.Contains(shadow.shadowKey))
                journal.State.usedShadows.Add(shadow.shadowKey);
            journal.State.energy = null;
            ClearInvestigation();
            journal.Save();
            Energy.energy = r.energy; Energy.fullEnergy = r.fullEnergy; Energy.percent = r.percent;
            // Only a summon is copied here; a receipt with bossSummoned other than 1 leaves the
            // earlier value unchanged.
            if (r.bossSummoned == 1){ Energy.bossSummoned = 1; Energy.bossId = r.bossId; }
            if (r.energyState != null) AcceptEnergy(r.energyState);
            if (r.shadowState != null) AcceptShadows(r.shadowState);
            Message = r.message ?? "调查完成";
        }
        /// <summary>
        /// Also removes the per-shadow copy, so PrepareInvestigation cannot restore a finished
        /// investigation.
        /// </summary>
        void ClearInvestigation()
        {
            var pending = journal.State.investigation;
            if (pending != null && !string.IsNullOrEmpty(pending.shadowKey)) journal.State.investigations.Remove(pending.shadowKey);
            journal.State.investigation = null;
        }
        /// <summary>
        /// A recorded battle result with no pending contribution is re-reported first. A loss ends
        /// there; a win creates a contribution carrying the ticket that ConfirmInvestigation
        /// stored, and that contribution is then sent.
        /// </summary>
        async Task RecoverEnergyReceipt()
        {
            var pending = journal.State.energy;
            var investigation = journal.State.investigation;
            if (pending == null && investigation?.action == "battle-result")
            {
                // An investigation from another session is discarded instead of being re-reported.
                if (Energy == null || (investigation.shadowKey ?? "").Split(':').FirstOrDefault()
                    != Energy.sessionId.ToString()) { ClearInvestigation(); journal.Save(); return; }
                var battleShadow = new WbEnergyShadow { shadowKey = investigation.shadowKey, type = 2 };
                bool win = investigation.win;
                await CompleteEnergyBattle(battleShadow, win, investigation.rounds); Guard();
                if (!win) return;
                pending = new WbPendingMutation { op = 105, reqId = "eg-" + Guid.NewGuid().ToString("N"),
                    shadowKey = battleShadow.shadowKey, shadowType = 2, win = true,
                    ticket = journal.State.investigation.ticket };
                journal.State.energy = pending; journal.Save();
            }
            if (pending == null) return;
            // A pending contribution whose key prefix does not match the current session is
            // dropped along with its investigation.
            if (Energy == null || (pending.shadowKey ?? "").Split(':').FirstOrDefault() != Energy.sessionId.ToString())
            { journal.State.energy = null; ClearInvestigation(); journal.Save(); return; }
            var shadow = new WbEnergyShadow { shadowKey = pending.shadowKey, type = pending.shadowType };
            WbEnergyReceipt r;
            try { r = await api.Contribute(pending.reqId, shadow, pending.win, pending.ticket); Guard(); }
            catch (WbException ex) { if (ex.Code > 0) { Guard(); journal.State.energy = null; ClearInvestigation(); journal.Save(); } throw; }
            ApplyEnergyReceipt(shadow, pending, r);
        }
        /// <summary>
        /// Settles any pending contribution, then parks an investigation for another shadow in the
        /// per-shadow map and restores this shadow's stored one. It either resumes a recorded
        /// battle or ensures a saved request exists and obtains its credential. Under
        /// ActivityRulesReady that credential is an "engage" ticket; otherwise a type-2 shadow gets
        /// a battle challenge token, and a type-1 shadow gets its ticket later from
        /// ConfirmInvestigation.
        /// </summary>
        public async Task PrepareInvestigation(WbEnergyShadow shadow)
        {
            Guard();
            if (preparing) throw new WbException(-2, "调查正在处理中，请稍候");
            preparing = true;
            try
            {
                InvestigationRecovered = false;
                if (!ActivityRulesReady && !StandardEnergyReady) return;
                await RecoverEnergyReceipt();
                Guard();
                if (!CanInvestigate(shadow)) throw new WbException(-3, "残影已经变化");
                var pending = journal.State.investigation;
                if (pending != null && pending.shadowKey != shadow.shadowKey)
                { journal.State.investigations[pending.shadowKey] = pending; journal.State.investigation = null; journal.Save(); pending = null; }
                WbPendingMutation stored;
                if (pending == null && journal.State.investigations.TryGetValue(shadow.shadowKey, out stored))
                    journal.State.investigation = pending = stored;
                if (!ActivityRulesReady && shadow.type == 2 && Energy.energyBattleVersion < 1)
                    throw new WbException(-3, "当前残影暂时无法挑战，请稍后再试");
                // With a recorded battle result, the same result is re-reported and, on a win,
                // contributed; InvestigationRecovered tells the caller the flow was resumed.
                if (!ActivityRulesReady && shadow.type == 2 && pending?.action == "battle-result")
                { bool win = pending.win; int rounds = pending.rounds; await CompleteEnergyBattle(shadow, win, rounds); Guard();
                    if (win) await Contribute(shadow, true); InvestigationRecovered = true; return; }
                // An expired ticket is dropped and a fresh request is started.
                if (pending != null && pending.action != "battle-result" && pending.expireAt > 0
                    && pending.expireAt <= api.Now) { ClearInvestigation(); pending = null; journal.Save(); }
                if (pending == null)
                {
                    pending = new WbPendingMutation { reqId = "wb-begin-" + Guid.NewGuid().ToString("N"),
                        shadowKey = shadow.shadowKey, shadowType = shadow.type };
                    // Persist the prepare request before the network call so the same request
                    // can be recovered after a restart.
                    journal.State.investigation = pending;
                    journal.State.investigations[shadow.shadowKey] = pending;
                    journal.Save();
                }
                // A ticket already held means preparation finished earlier, so no request is sent.
                if (!string.IsNullOrEmpty(pending.ticket)) return;
                if (!ActivityRulesReady)
                {
                    if (shadow.type == 2 && string.IsNullOrEmpty(pending.challenge))
                    {
                        var res = await api.BeginEnergyBattle(pending.reqId, shadow.shadowKey);
                        Guard();
                        if (!res.ok || string.IsNullOrEmpty(res.token)) throw new WbException(-3, "战斗凭据未确认");
                        pending.challenge = res.token; pending.expireAt = res.expireAt; journal.Save();
                    }
                    return;
                }
                WbTestReceipt r;
                try { r = await api.TestAction("engage", pending.reqId, shadow.shadowKey, 0, 0, ""); }
                catch (WbException ex) { if (ex.Code > 0) { Guard(); ClearInvestigation(); journal.Save(); } throw; }
                Guard();
                if (!r.ok || string.IsNullOrEmpty(r.ticket)) throw new WbException(-3, "调查凭据未确认");
                pending.ticket = r.ticket;
                pending.expireAt = r.expiresAt;
                journal.Save();
            }
            finally { preparing = false; }
        }
        /// <summary>
        /// No-op under ActivityRulesReady. The result is journaled before sending, and a repeated
        /// report must use the same win and rounds. The request id is "result-" plus the stored id,
        /// so retries send the same id.
        /// </summary>
        public async Task CompleteEnergyBattle(WbEnergyShadow shadow, bool win, int rounds)
        {
            Guard();
            if (ActivityRulesReady) return;
            var pending = journal.State.investigation;
            if (pending == null || pending.shadowKey != shadow.shadowKey || string.IsNullOrEmpty(pending.challenge))
                throw new WbException(-3, "本场战斗凭据缺失");
            if (pending.action == "battle-result")
            {
                // A recorded result is re-reported with the same request.
                if (pending.win != win || pending.rounds != rounds)
                    throw new WbException(-3, "战斗结果与原记录不一致");
            }
            pending.action = "battle-result"; pending.win = win; pending.rounds = rounds; journal.Save();
            try
            {
                var r = await api.FinishEnergyBattle("result-" + pending.reqId, shadow.shadowKey,
                    pending.challenge, win, rounds);
                Guard();
                if (!r.ok || r.win != win || string.IsNullOrEmpty(r.resultToken))
                    throw new WbException(-3, "战斗结果未确认，请重新调查原残影查询");
                // A loss clears the investigation, so the next attempt starts a fresh battle
                // request.
                if (!win)
                {
                    ClearInvestigation(); journal.Save();
                    Message = "战斗失败，本次未获得能量。";
                    return;
                }
                await ConfirmInvestigation(shadow, null, r.resultToken);
            }
            catch (WbException ex)
            {
                if (ex.Code > 0) { Guard(); ClearInvestigation(); journal.State.energy = null; journal.Save(); }
                throw;
            }
        }
        /// <summary>
        /// A stored talk node of the form worldboss-energy-dialogue:N, with N from 0 to count - 1,
        /// forces that choice so a resumed investigation shows the same dialogue. Example: count 4
        /// and suffix 2 returns 2, while suffix 5 falls back to random. UnityEngine.Random.Range
        /// with ints excludes the upper bound.
        /// </summary>
        public int ChooseInvestigationDialogue(int count)
        {
            if (count <= 0) throw new ArgumentOutOfRangeException("count");
            var forced = journal.State.investigation?.talkNode;
            int fixedIndex;
            if (forced != null && forced.StartsWith("worldboss-energy-dialogue:", StringComparison.Ordinal)
                && int.TryParse(forced.Substring("worldboss-energy-dialogue:".Length), out fixedIndex)
                && fixedIndex >= 0 && fixedIndex < count) return fixedIndex;
            return UnityEngine.Random.Range(0, count);
        }
        /// <summary>
        /// No-op under ActivityRulesReady. A type-2 shadow that fails CanInvestigate is still
        /// accepted when this shadow has a recorded battle result and a challenge. Talk node and
        /// battle token, once recorded, must match on retries and are saved before the request is
        /// sent.
        /// </summary>
        public async Task ConfirmInvestigation(WbEnergyShadow shadow, string talkNode = null, string battleToken = null)
        {
            Guard();
            if (ActivityRulesReady) return;
            var pending = journal.State.investigation;
            if (!CanInvestigate(shadow) && !(shadow != null && shadow.type == 2 && pending?.action == "battle-result"
                && pending.shadowKey == shadow.shadowKey && !string.IsNullOrEmpty(pending.challenge)))
                throw new WbException(-3, "残影已经变化，请重新调查");
            if (pending == null || pending.shadowKey != shadow.shadowKey)
                throw new WbException(-3, "调查记录已变化");
            if (!string.IsNullOrEmpty(pending.ticket)) return;
            if ((pending.talkNode != null && pending.talkNode != talkNode)
                || (pending.battleToken != null && pending.battleToken != battleToken))
                throw new WbException(-3, "调查凭证与原记录不一致");
            pending.talkNode = talkNode; pending.battleToken = battleToken; journal.Save();
            WbInvestigationReceipt r;
            try { r = await api.Investigation(pending.reqId, shadow, pending.talkNode, pending.battleToken); }
            catch (WbException ex) { if (ex.Code > 0) { Guard(); ClearInvestigation(); journal.Save(); } throw; }
            Guard();
            if (!r.ok || string.IsNullOrEmpty(r.ticket) || r.shadowType != shadow.type)
                throw new WbException(-3, "调查凭据未确认");
            pending.ticket = r.ticket;
            journal.Save();
        }
        /// <summary>
        /// Only 1 or 10 chests per call. A pending open of the other size blocks until it is
        /// retried. The pending record is cleared only after energy has been re-read, so a failure
        /// before then keeps the request id for a retry.
        /// </summary>
        public async Task OpenChests(int count)
        {
            Guard();
            if (!ActivityRulesReady || working) throw new WbException(-3, "正在处理中，请稍后重试");
            if (count != 1 && count != 10) throw new ArgumentOutOfRangeException("count");
            var pending = journal.State.chest;
            if (pending != null && pending.index != count)
                throw new WbException(-3, "上次开箱尚未确认，请先重试打开" + pending.index + "箱");
            if (pending == null)
            {
                pending = new WbPendingMutation { reqId = "wb-chest-" + Guid.NewGuid().ToString("N"), index = count };
                journal.State.chest = pending; journal.Save();
            }
            working = true;
            try
            {
                try { await api.Chest(count, pending.reqId); }
                catch (WbException ex) { if (ex.Code > 0) { Guard(); journal.State.chest = null; journal.Save(); } throw; }
                Guard();
                var r = await ReadEnergy(); Guard(); AcceptEnergy(r);
                Message = "已打开" + count + "箱，奖励已发到邮箱，请领取。";
                journal.State.chest = null; journal.Save();
            }
            finally { working = false; }
        }
        /// <summary>
        /// Generic activity action that requires ActivityRulesReady. A pending action with
        /// different parameters blocks; a matching one is re-sent with its id. Hidden and claim
        /// actions apply returned energy after checking the session; other actions run a full
        /// RefreshCore while holding working, and the pending record is cleared last.
        /// </summary>
        public async Task TestAction(string action, string shadowKey = "", int index = 0, int tier = 0,
            string itemId = "")
        {
            Guard();
            if (!ActivityRulesReady || working) throw new WbException(-3, "活动信息尚未同步或正在处理中，请稍后重试");
            working = true;
            try
            {
                var pending = journal.State.testAction;
                if (pending != null && (pending.action != action || pending.shadowKey != shadowKey
                    || pending.index != index || pending.tier != tier || pending.itemId != itemId))
                    throw new WbException(-3, "上次操作待确认，请重试原操作");
                if (pending == null)
                {
                    pending = new WbPendingMutation { action = action, reqId = "wb-op-" + Guid.NewGuid().ToString("N"),
                        shadowKey = shadowKey, index = index, tier = tier, itemId = itemId };
                    journal.State.testAction = pending;
                    journal.Save();
                }
                WbTestReceipt r;
                try { r = await api.TestAction(pending.action, pending.reqId, pending.shadowKey, pending.index, pending.tier, pending.itemId); }
                catch (WbException ex) { if (ex.Code > 0) { Guard(); journal.State.testAction = null; journal.Save(); } throw; }
                Guard();
                if (!r.ok) throw new WbException(-3, "操作回执尚未确认");
                Message = r.message ?? "操作完成";
                // When the receipt carries no energy state, the energy points are re-read instead.
                if ((action == "hidden" || action == "claim") && r.energyState != null)
                {
                    if (r.energyState.sessionId != Energy.sessionId)
                        throw new WbException(-3, "活动已经切换，请刷新后重试");
                    AcceptEnergy(r.energyState);
                    if (action == "hidden" && r.shadowState != null) AcceptShadows(r.shadowState);
                    else if (action == "hidden") await RefreshEnergyPoints();
                }
                else if (action == "hidden" || action == "claim") await RefreshEnergyPoints();
                else await RefreshCore(true);
                Guard();
                journal.State.testAction = null; journal.Save();
            }
            finally { working = false; }
        }
        /// <summary>
        /// After this, Guard throws in every in-flight call. The account's vehicle-skin and
        /// activity-reward state is cleared, and the global treasure and scene state is cleared
        /// only if this instance is Current.
        /// </summary>
        public void Dispose()
        {
            disposed = true;
            WorldBossVehicleSkins.Clear(account);
            WorldBossActivityRewards.Clear(account);
            if (ReferenceEquals(Current, this)) { Current = null; WorldBossTreasure.Clear(); WorldBossEnergyScene.Clear(); }
        }
    }
}
