/*
 * Keeps one chapter's progress for the current player and mirrors it into save event stats that
 * the story reads. Online, the progress comes from the server: Refresh and Poll fetch it with
 * message 2601, and Act sends an action with message 2602 and applies the returned rewards once
 * per action. Offline, Act writes "solu-server-" stats directly and grants items locally. Identity
 * drops the cached state whenever the account, server or save object changes, and each callback
 * checks Current so that replies for an older identity are ignored. The serializable classes at
 * the end hold content definitions for engines, enemies, groups and drop rates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorsaVia;
using Mirror;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;

public static class SoluChapterClient
{
    /// <summary>
    /// Stays null until a 2601 or 2602 reply succeeds; while it is null, Ready is false online and
    /// CanChallenge and Flag report false and 0.
    /// </summary>
    static SoluChapterStateDto state;
    /// <summary>
    /// requesting stops Poll from sending a second 2601 while one is pending. carSavePending keeps
    /// CarClaimComplete false until the cloud checkpoint after a car claim succeeds.
    /// </summary>
    static bool requesting, carSavePending;
    /// <summary>
    /// A realtime deadline in seconds; each Refresh moves it 2 seconds ahead, so Poll sends at most
    /// one request every 2 seconds.
    /// </summary>
    static float refreshAt;
    /// <summary>
    /// owner, zone and ownedSave record which account, server and save object the cached state
    /// belongs to.
    /// </summary>
    static long owner;
    static int zone;
    static SavePlayer ownedSave;

    /// <summary>
    /// Compares the save by reference, so loading a different save object clears the state and the
    /// pending flags even when the account and server stay the same.
    /// </summary>
    static void Identity()
    {
        var save = SaveManager.GetSavePlayer();
        if (owner != NetSession.AccountId || zone != NetSession.ServerId || !ReferenceEquals(ownedSave, save))
        {
            owner = NetSession.AccountId;
            zone = NetSession.ServerId;
            ownedSave = save;
            state = null;
            requesting = carSavePending = false;
            refreshAt = 0;
        }
    }

    /// <summary>
    /// Also requires Online, so a reply that arrives after switching to offline mode is dropped.
    /// </summary>
    static bool Current(long account, int server, SavePlayer save) =>
        account == NetSession.AccountId && server == NetSession.ServerId &&
        ReferenceEquals(save, SaveManager.GetSavePlayer()) && Online;

    public static bool Online => SaveManager.OnlineMode;
    /// <summary>
    /// Offline mode reads the save directly, so it counts as ready at once.
    /// </summary>
    public static bool Ready { get { Identity(); return !Online || state != null; } }

    /// <summary>
    /// Online, a boss missing from canChallenge counts as not challengeable. Offline, a boss can be
    /// challenged until its "kill:" flag is set.
    /// </summary>
    public static bool CanChallenge(string boss)
    {
        Identity();
        return Online ? state != null && state.canChallenge.TryGetValue(boss, out var can) && can
            : Flag("kill:" + boss) == 0;
    }

    /// <summary>
    /// Offline flags use the same keys as server flags with a "solu-server-" prefix, so callers
    /// read both modes the same way. A missing key or a missing save gives 0.
    /// </summary>
    public static int Flag(string key)
    {
        Identity();
        if (Online) return state != null && state.flags.TryGetValue(key, out var value) ? value : 0;
        var save = SaveManager.GetSavePlayer();
        return save == null ? 0 : save.GetEventStat("solu-server-" + key);
    }

    /// <summary>
    /// Online, the server flag alone is not enough: the claim must also be applied locally, shown
    /// by the applied stat or an owned "no4" tank, and no cloud save may still be pending.
    /// </summary>
    public static bool CarClaimComplete
    {
        get
        {
            if (Flag("car-claim") == 0) return false;
            if (!Online) return true;
            var save = SaveManager.GetSavePlayer();
            return !carSavePending && save != null &&
                   (save.GetEventStat("solu-applied-car-claim") > 0 ||
                    save.tanks.Any(t => t != null && t.dipanId == "no4"));
        }
    }

    /// <summary>
    /// Skips while a battle is busy or the game is paused. Act pauses the game during its request,
    /// so Poll waits for it.
    /// </summary>
    public static void Poll(YierTownMap map)
    {
        if (!Online || requesting || Time.realtimeSinceStartup < refreshAt) return;
        var game = GameManager.GetInstance();
        if (game == null || game.BattleSceneBusy() || game.isPause) return;
        Refresh(map, null);
    }

    public static void Refresh(YierTownMap map, UnityAction<bool> done)
    {
        // Offline there is nothing to fetch, so the call succeeds at once.
        if (!Online) { done?.Invoke(true); return; }
        var net = NetManager.Instance;
        if (net == null || !net.Connected) { done?.Invoke(false); return; }
        Identity();
        // Captures the identity before the async send so the callback can tell whether the reply
        // is stale.
        var account = owner; var server = zone; var save = ownedSave;
        requesting = true; refreshAt = Time.realtimeSinceStartup + 2;
        net.Client.Send(2601, new bb(), response =>
        {
            // A stale reply returns without calling done. The requesting flag was already reset by
            // Identity when the identity changed.
            if (!Current(account, server, save)) return;
            requesting = false;
            // On failure the previous state is kept, and Poll retries once refreshAt has passed.
            if (response == null || response.code != 0) { done?.Invoke(false); return; }
            state = JsonConvert.DeserializeObject<SoluChapterStateDto>(response.data);
            ApplyFlags();
            // Redraws the map with the chapter story when a SoluChapterRuntime is attached, and
            // otherwise with the village story.
            if (map != null)
            {
                var runtime = map.GetComponent<SoluChapterRuntime>();
                if (runtime != null) SoluChapterStory.Refresh(map, runtime.sourceId);
                else WugeVillageStory.RefreshLocal(map);
            }
            done?.Invoke(true);
        });
    }

    public static void Act(YierTownMap map, string action, UnityAction<bool> done)
    {
        if (!Online)
        {
            // The offline path only runs when the story is in local mode.
            if (!SoluChapterStory.Local) { done?.Invoke(false); return; }
            var offline = SaveManager.GetSavePlayer();
            // The bounty can only be claimed after the "mystery" kill flag is set.
            if (action == "bounty-claim" && Flag("kill:mystery") == 0)
            {
                done?.Invoke(false); return;
            }
            // Read before the stat is written, so each reward below is granted only the first time
            // an action runs. Repeating the action only writes the flag again.
            var offlineFirst = offline.GetEventStat("solu-server-" + action) == 0;
            offline.UpdateEventStat("solu-server-" + action, 1);
            // Turning the pump off clears the "pump" flag, which ApplyFlags then turns into zeros
            // for the pump stats.
            if (action == "pump-off") offline.UpdateEventStat("solu-server-pump", 0);
            if (offlineFirst && action == "chest-6") SoluChapterStory.GrantLocal("solu_glasses");
            if (offlineFirst && action == "chest-8") SoluChapterStory.GrantLocal("solu_iron_boots");
            if (offlineFirst && action == "car-claim") GrantOfflineCar();
            if (offlineFirst && action == "bounty-claim")
            {
                // Adds the content definition's bounty to the local diamond stat. With the default
                // of 20, a first claim takes 0 to 20.
                offline.UpdateEventStat("solu-local-diamonds",
                    offline.GetEventStat("solu-local-diamonds") +
                    SoluChapterContent.Definition.mysteryBountyDiamonds);
                SyncLocalWallet();
            }
            ApplyFlags(); Save(); done?.Invoke(true);
            return;
        }

        var net = NetManager.Instance;
        if (net == null || !net.Connected) { Failure("连接中断，请重试。", done); return; }
        var account = NetSession.AccountId; var server = NetSession.ServerId;
        var actionSave = SaveManager.GetSavePlayer();
        // The game stays paused until a current reply arrives or the Failure panel is closed.
        GameManager.GetInstance().isPause = true;
        net.Client.Send(2602,
            new SoluChapterActionDto { action = action }, async response =>
            {
                if (!Current(account, server, actionSave)) return;
                GameManager.GetInstance().isPause = false;
                if (response == null || response.code != 0)
                {
                    Failure(response == null ? "没有收到确认，请重试。" : response.msg, done);
                    return;
                }
                var dto = JsonConvert.DeserializeObject<SoluChapterStateDto>(response.data);
                // The "solu-applied-" stat stops rewards from being granted twice. For example,
                // after a car claim whose cloud save failed, a retry skips the grant and goes
                // straight to the save again.
                var appliedKey = "solu-applied-" + action;
                var alreadyApplied = SaveManager.GetSavePlayer().GetEventStat(appliedKey) > 0;
                var isCarClaim = action == "car-claim";
                // The first car claim must name tank "no4" and carry the exact three-part receipt,
                // or nothing is granted.
                if (isCarClaim && !alreadyApplied &&
                    (dto == null || dto.tankId != "no4" || !CompleteCarReceipt(dto.rewards)))
                {
                    Failure("战车领取凭据不完整，请重试。", done); return;
                }
                if (!alreadyApplied)
                {
                    // Every reward is checked before any is granted, so one bad entry rejects the
                    // whole batch.
                    if (!ValidateRewards(dto.rewards))
                    {
                        Failure("奖励校验失败，请重试。", done); return;
                    }
                    if (dto.tankId == "no4") GrantCar(dto.rewards);
                    else foreach (var reward in dto.rewards) AddReward(reward);
                    if (dto.goldReward > 0)
                    {
                        var save = SaveManager.GetSavePlayer();
                        // The server balance, when given, replaces the local gold. Otherwise the
                        // reward is added as a long and capped: 2,147,483,000 + 1,000 becomes
                        // 2,147,483,647.
                        save.gold = dto.goldBalance != null
                            ? (int)Math.Min(int.MaxValue, dto.goldBalance.Value)
                            : (int)Math.Min(int.MaxValue, (long)save.gold + dto.goldReward);
                    }
                    SaveManager.GetSavePlayer().UpdateEventStat(appliedKey, 1);
                }
                // The state is replaced even when the rewards were already applied, so the flags
                // always follow the latest reply.
                state = dto; ApplyFlags();
                if (isCarClaim)
                {
                    // Set before the await so CarClaimComplete stays false until the cloud
                    // checkpoint is confirmed. If the save fails, it stays set.
                    carSavePending = true;
                    GameManager.GetInstance().isPause = true;
                    bool saved;
                    try { saved = await CloudSaveManager.PushVerifiedIncomeCheckpointAsync(); }
                    catch (Exception ex)
                    {
                        UnityEngine.Debug.LogWarning("[索鲁领车] 云档确认失败：" + ex.Message);
                        saved = false;
                    }
                    // The identity is checked again because it may have changed during the await.
                    if (!Current(account, server, actionSave)) return;
                    if (!saved)
                    {
                        Failure("战车进度尚未保存，请和车主再对话重试。", done); return;
                    }
                    carSavePending = false;
                    GameManager.GetInstance().isPause = false;
                }
                else Save();
                if (map != null)
                {
                    var runtime = map.GetComponent<SoluChapterRuntime>();
                    if (runtime != null) SoluChapterStory.Refresh(map, runtime.sourceId);
                    else WugeVillageStory.RefreshLocal(map);
                }
                done?.Invoke(true);
            });
    }

    /// <summary>
    /// Pauses the game while the message is shown. Closing the panel through its second callback
    /// unpauses the game and reports false to done.
    /// </summary>
    static void Failure(string message, UnityAction<bool> done)
    {
        GameManager.GetInstance().isPause = true;
        AsidePanel.GetInstance().Open(message, () => { }, () =>
        {
            AsidePanel.GetInstance().Close();
            GameManager.GetInstance().isPause = false;
            done?.Invoke(false);
        }, true);
    }

    /// <summary>
    /// Requires exactly three non-null rewards whose item ids are exactly these three and whose
    /// instance ids all differ. For example, two "ta_0001" plus one "td_0001" form a set of two ids
    /// and fail.
    /// </summary>
    static bool CompleteCarReceipt(List<SoluChapterReward> rewards)
    {
        if (rewards == null || rewards.Count != 3 || rewards.Any(r => r == null)) return false;
        var ids = new HashSet<string>(rewards.Select(r => r.itemId));
        return ids.SetEquals(new[] { "ta_0001", "td_0001", "te_0040" }) &&
               rewards.Select(r => r.instanceId).Distinct(StringComparer.Ordinal).Count() == 3;
    }

    /// <summary>
    /// An empty list passes. Every reward must have num 1. Types that need an instance id also need
    /// star 1, non-empty affix, instance and drop token values, and an affix from that type's pool.
    /// </summary>
    static bool ValidateRewards(IEnumerable<SoluChapterReward> rewards)
    {
        foreach (var r in rewards)
        {
            if (!DataUtil.TryGetItemData(r.itemId, out var data) || r.num != 1) return false;
            if (ItemInstance.NeedsInstanceId(data.itemType))
            {
                if (r.star != 1 || string.IsNullOrEmpty(r.affixId) ||
                    string.IsNullOrEmpty(r.instanceId) || string.IsNullOrEmpty(r.dropToken))
                    return false;
                if (!DataUtil.affixPool.TryGetValue(data.itemType, out var pool) || !pool.Contains(r.affixId))
                    return false;
            }
        }
        return true;
    }

    static ItemInstance Instance(SoluChapterReward r) => new ItemInstance(r.itemId, r.num, false, 0, 0)
    {
        affixId = r.affixId,
        affixStar = r.star,
        instanceId = r.instanceId,
        dropToken = r.dropToken
    };

    /// <summary>
    /// Searches the bag, the warehouse, the actors' equipped items and each tank's holes, computer,
    /// engine and items. An empty id is never found, so rewards without an instance id are always
    /// granted.
    /// </summary>
    static bool HasInstance(string id)
    {
        if (string.IsNullOrEmpty(id)) return false;
        var save = SaveManager.GetSavePlayer();
        if (save.items.Concat(save.warehouseList).Concat(save.actors.SelectMany(x => x.equiped))
                .Any(x => x != null && x.instanceId == id)) return true;
        foreach (var tank in save.tanks)
            if (tank.holes.Concat(tank.computer).Concat(tank.engine).Concat(tank.items)
                    .Any(x => x != null && x.instanceId == id)) return true;
        return false;
    }

    static void AddReward(SoluChapterReward r)
    {
        // Skipping instances the player already holds keeps a repeated reply from duplicating
        // items.
        if (HasInstance(r.instanceId)) return;
        ItemGrant.GrantToBagOrWarehouse(Instance(r));
    }

    static void GrantCar(List<SoluChapterReward> rewards)
    {
        var save = SaveManager.GetSavePlayer();
        // Reuses an existing "no4" tank. A new tank has its part slots cleared so the reward parts
        // can fill slot 0.
        var tank = save.tanks.FirstOrDefault(x => x.dipanId == "no4");
        var created = tank == null;
        if (created)
        {
            tank = new TankStat("no4", false);
            Array.Clear(tank.holes, 0, tank.holes.Length);
            Array.Clear(tank.computer, 0, tank.computer.Length);
            Array.Clear(tank.engine, 0, tank.engine.Length);
            save.tanks.Add(tank);
        }
        foreach (var r in rewards)
        {
            if (HasInstance(r.instanceId)) continue;
            var item = Instance(r);
            // A part goes into slot 0 of its type only if that slot is empty. Otherwise it goes to
            // the bag or warehouse.
            if (item.itemType == ItemType.TankMain && tank.holes[0] == null) tank.holes[0] = item;
            else if (item.itemType == ItemType.TankComputer && tank.computer[0] == null) tank.computer[0] = item;
            else if (item.itemType == ItemType.TankEngine && tank.engine[0] == null) tank.engine[0] = item;
            else ItemGrant.GrantToBagOrWarehouse(item);
        }
        // Only a newly created tank gets sp and a starting position. sp is set after the parts are
        // placed.
        if (created)
        {
            tank.sp = tank.GetSpMax();
            tank.locId = "索鲁镇";
            tank.locX = 52.5f;
            tank.locY = -28.5f;
            tank.directionRecord = "Down";
            var game = GameManager.GetInstance();
            // When the player is in that scene, OnDownFromTank is called with the same position,
            // id and direction.
            if (game != null && game.activeGameSceneId == "索鲁镇")
                game.OnDownFromTank(new Vector3(52.5f, -28.5f, 0), tank.id, tank.dipanId, "Down");
        }
    }

    /// <summary>
    /// Does nothing if a "no4" tank already exists. The parts are built locally with random affixes
    /// and "solu-local-" GUID instance ids and are placed into slot 0 of their type.
    /// </summary>
    static void GrantOfflineCar()
    {
        var save = SaveManager.GetSavePlayer();
        if (save.tanks.Any(x => x.dipanId == "no4")) return;
        var tank = new TankStat("no4", false);
        save.tanks.Add(tank);
        foreach (var id in new[] { "ta_0001", "td_0001", "te_0040" })
        {
            var data = DataUtil.itemDataDic[id]; var item = new ItemInstance(id, 1, false, 0, 0)
            {
                affixId = DataUtil.GetRandomAffixId(data.itemType),
                affixStar = 1,
                instanceId = "solu-local-" + Guid.NewGuid().ToString("N")
            };
            if (data.itemType == ItemType.TankMain) tank.holes[0] = item;
            if (data.itemType == ItemType.TankComputer) tank.computer[0] = item;
            if (data.itemType == ItemType.TankEngine) tank.engine[0] = item;
        }
        tank.sp = tank.GetSpMax(); tank.locId = "索鲁镇"; tank.locX = 52.5f; tank.locY = -28.5f;
        tank.directionRecord = "Down";
        var game = GameManager.GetInstance();
        if (game != null && game.activeGameSceneId == "索鲁镇")
            game.OnDownFromTank(new Vector3(52.5f, -28.5f, 0), tank.id, tank.dipanId, "Down");
    }

    /// <summary>
    /// Writes the offline kill stat without checking Online, so offline CanChallenge reports false
    /// for this boss afterwards.
    /// </summary>
    public static void MarkOfflineWin(string boss)
    {
        SaveManager.GetSavePlayer().UpdateEventStat("solu-server-kill:" + boss, 1);
        ApplyFlags(); Save();
    }

    /// <summary>
    /// Turns the chapter flags into the save stats that the story scripts read. It does nothing
    /// when there is no save.
    /// </summary>
    static void ApplyFlags()
    {
        var p = SaveManager.GetSavePlayer(); if (p == null) return;
        void Set(string name, int value) { p.UpdateEventStat(name, value); }
        foreach (var n in new[] { 1, 2, 3 }) Set("solu-henchman-" + n, Flag("henchman-" + n));
        Set("solu-mystery-hidden", CanChallenge("mystery") ? 0 : 1);
        var pump = Flag("pump") > 0; Set("solu-var-317", pump ? 1 : 0); Set("solu-sw-36", pump ? 1 : 0);
        // Gives 3 once the crocodile is killed, else 2 while the pump is on, else 0.
        Set("solu-var-316", Flag("kill:crocodile") > 0 ? 3 : (pump ? 2 : 0));
        Set("solu-sw-34", Flag("kill:varu"));
        // Only ever sets the dock stat to 1 and never clears it here.
        if (Flag("kill:varu") > 0) Set("wuge-dock-won", 1);
        Set("solu-crocodile-won", Flag("kill:crocodile"));
        Set("solu-car-request", Flag("car-request"));
        Set("solu-sw-37", Flag("car-claim"));
        // Each of chests 6 and 8 writes the same flag to two stats.
        foreach (var c in new[] { 6, 8 })
        {
            Set("solu-chest-" + c, Flag("chest-" + c));
            Set("solu-self-169-" + c + "-A", Flag("chest-" + c));
        }
    }

    public static void SyncLocalWallet()
    {
    }

    /// <summary>
    /// Syncs position and saves the story first, then pushes a cloud checkpoint only when online.
    /// </summary>
    static void Save()
    {
        PositionSync.Apply(SaveManager.GetSavePlayer());
        StoryRuntime.SaveNow();
        if (Online) CloudSaveManager.PushCheckpointNow();
    }
}

/// <summary>
/// Plain serializable data with no behavior of its own.
/// </summary>
[Serializable]
public sealed class SoluEngineDefinition
{
    public bool fixedExtras;
    public int hit,critical,combo;
}
[Serializable]
public sealed class SoluEnemyDefinition
{
    public string id,name,template,battlerName;
    public int sourceEnemy,level,hpMax,atk,defense,speed,exp,gold;
    public float acidChance;
    public List<string> dropPool;
}
[Serializable]
public sealed class SoluGroupDefinition
{
    public string id,mapId,bossKey;
    public int sourceTroop;
    public List<string> enemies;
}
[Serializable]
public sealed class SoluContentDefinition
{
    public SoluEngineDefinition v48;
    public List<SoluEnemyDefinition> enemies;
    public List<SoluGroupDefinition> groups;
    public List<string> worldGroups,sewerGroups;
    /// <summary>
    /// Initial values are 0.02 and 0.15 for drops and 20 for the bounty. Act's offline bounty claim
    /// reads mysteryBountyDiamonds.
    /// </summary>
    public float wildDropRate=0.02f,bossDropRate=0.15f;
    public int mysteryBountyDiamonds=20;
}
