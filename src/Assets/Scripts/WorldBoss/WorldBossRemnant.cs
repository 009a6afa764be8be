using System;
using System.Collections;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace TorsaVia.WorldBoss
{
    /// <summary>
    /// 试炼外配置的固定残影数值。
    /// </summary>
    [Serializable]
    public sealed class WbRemnantNumbers
    {
        /// <summary>
        /// Ready requires this flag to be set, so numbers left at their defaults never count as
        /// usable even if the other fields happen to pass.
        /// </summary>
        public bool configured;
        public string displayName;
        public int hp;
        public int atk;
        public int def;
        public int speed;
        public int level;
        public int hit;
        public int miss;
        public int ordinaryShield;
        public int exp;
        public int gold;
        public int legendPoolSource;
        public bool isBoss;
        public float missRate;
        public float criticalRate;
        /// <summary>
        /// Copied into EnemyConfig.commandTimers by ApplyDetails.
        /// </summary>
        public int commandCount = 1;
        /// <summary>
        /// Six damage multipliers, indexed by the AttackProperty value minus one; entries left at 1
        /// leave that element's damage unchanged.
        /// </summary>
        public float[] elementRates = { 1, 1, 1, 1, 1, 1 };

        /// <summary>
        /// Attach and Build both check this: Attach does nothing and Build throws when it is false.
        /// Only hp must be positive; atk, def and speed may be zero.
        /// </summary>
        public bool Ready => configured && hp > 0 && atk >= 0 && def >= 0 && speed >= 0;
        public string UnavailableReason => "残影数值尚未配置，暂不可挑战";

        /// <summary>
        /// Scales damage by the multiplier for the attack's element and rounds down. For example,
        /// 100 damage with property value 2 reads elementRates[1]; at 1.5 this gives 150, and 7
        /// damage at 0.35 gives floor(2.45) = 2. Damage of zero or less, property value 0, or an
        /// index past the array returns the damage unchanged. The decimal arithmetic avoids float
        /// rounding, and the result is capped at int.MaxValue.
        /// </summary>
        public int ElementDamage(int damage, AttackProperty property)
        {
            int i = (int)property - 1;
            return damage <= 0 || i < 0 || elementRates == null || i >= elementRates.Length
                ? damage : (int)Math.Min(int.MaxValue, Math.Floor((decimal)damage * (decimal)elementRates[i]));
        }

        /// <summary>
        /// Copies every stat except hp, atk, def and speed, which Build assigns before calling
        /// this. The six elemental defense fields are zeroed, and HandleHit scales elemental damage
        /// through ElementDamage instead.
        /// </summary>
        public void ApplyDetails(EnemyConfig cfg)
        {
            cfg.level = level;
            cfg.speed = speed;
            cfg.hit = hit;
            cfg.miss = miss;
            cfg.missRate = missRate;
            cfg.baojiRate = criticalRate;
            cfg.shiled = ordinaryShield;
            cfg.isBoss = isBoss;
            cfg.battlerType = BattlerType.Creature;
            cfg.exp = exp;
            cfg.gold = gold;
            cfg.commandTimers = commandCount;
            cfg.defFire = cfg.defIce = cfg.defElectricity = cfg.defSound = cfg.defGas = cfg.defLaser = 0;
        }
    }

    [Serializable]
    public sealed class WbMonsterNumbers
    {
        public WbRemnantNumbers marsh, hospital, boss;
    }

    /// <summary>
    /// Scriptable asset loaded from Resources. It holds the template prefab and the remnant numbers
    /// that Attach and Build read.
    /// </summary>
    public sealed class WorldBossPreludeSettings : ScriptableObject
    {
        public GameObject remnantTemplate;
        public string treasureMap;
        public string headquartersMap = "猎人协会";
        public Vector2 treasurePosition;
        public string laserItemId = "se_wb_old_laser";
        public string[] attributeIds = new string[6];
        public bool treasureConfigured, attributeIdsConfirmed;
        public WbRemnantNumbers marsh = new WbRemnantNumbers();
        public WbRemnantNumbers hospital = new WbRemnantNumbers();
        public WbRemnantNumbers boss = new WbRemnantNumbers();
        /// <summary>
        /// Resources.Load returns null when no asset exists at the path, so callers reach these
        /// fields through null-conditional access.
        /// </summary>
        public static WorldBossPreludeSettings Load() => Resources.Load<WorldBossPreludeSettings>("WorldBoss/PreludeSettings");
    }

    /// <summary>寻宝残影点击处理。</summary>
    public sealed class WorldBossPreludeShadow : MonoBehaviour, I_Event
    {
        public bool hospital;
        public Rect bounds;
        /// <summary>
        /// Forwards the hospital flag to the scene's investigate step and then invokes the
        /// completion callback at once.
        /// </summary>
        public void ExcuteEvent(UnityAction done) { WorldBossPreludeScene.Investigate(hospital); done?.Invoke(); }
    }

    /// <summary>
    /// Plain serializable payload types with public fields, which serializers read and write by
    /// field name. Times, HP and damage are long values.
    /// </summary>
    [Serializable] public class WbActivity { public long activityId, startTime, endTime, maxHp, curHp, serverTime; public string bossId, bossName; public int status; public int? soloEnabled, teamEnabled; }
    [Serializable] public class WbPersonal { public WbCosmeticRight[] cosmeticRights; public int chestCount; public long activityId, soloDamage, teamDamage, totalDamage, soloLastDamage, teamLastDamage, soloNextTime, teamNextTime, serverTime; }
    [Serializable] public class WbRankItem { public int rank, level; public long accountId, damage; public string name, tankId; }
    [Serializable] public class WbRank { public long activityId, myDamage; public WbRankItem[] rankList; public int myRank, totalCount; }
    [Serializable] public class WbHistoryItem { public long activityId, startTime, endTime; public string bossName; public int result, punishId; }
    [Serializable] public class WbHistory { public WbHistoryItem[] list; public int totalCount; }
    [Serializable] public class WbPunishment { public bool active; public int punishId, punishType; public string name; public double value; public long endTime; }
    [Serializable] public class WbDetail { public long activityId; public int type; public WbRankItem[] rankList; public WbPunishment punish; }
    [Serializable] public class WbBoss { public string bossId, name, modelId; public long maxHp, curHp; public int atk, def, maxRounds; public float scaleMultiplier; public bool isWorldBoss, isFixedAttribute; }
    [Serializable] public class WbStart { public string sessionId, enterParam, testProfileLabel; public int battleSeed, rulesVersion; public WbBoss bossData; public WbCosmeticRight[] cosmeticRights; public WbTitleRight[] titleRights; public WbVehicleSkin[] vehicleSkinRights; public WbPoyingState[] ammoWallets; }
    [Serializable] public class WbAccountDamage { public long accountId, damage; }
    [Serializable] public class WbDamage { public long curHp, killerAccountId, acceptedDamage, sessionDamage; public int ackedSeq; public bool isKilled, duplicated; }
    [Serializable] public class WbEnd { public long soloDamage, teamDamage, sessionDamage, endedAt; public int chestGranted, rounds; public bool isBossKilled, replay, settled; }
    [Serializable] public class WbReconnect { public string sessionId, battleState; public long bossCurHp, confirmedDamage, reporterAccountId; public WbAccountDamage[] damageByAccount; public int ackedSeq, chestGranted, rounds, remainSec; public bool? canResume; public bool settled; }
    [Serializable] public class WbReward { public string itemId; public long count; }
    [Serializable] public class WbChest { public WbReward[] rewardList; public int chestLeft; }
    [Serializable] public class WbMarker { public string bossId; public int x, y, size; }
    [Serializable] public class WbChampion { public long activityId, accountId, damage, settledAt; public string name; }
    [Serializable] public class WbMarkers { public int mapId, visible; public string mapName, town, schedule; public WbChampion champion; public bool testAllDay; public WbMarker[] markers; }
    [Serializable] public class WbCooldown { public bool soloReady, teamReady; public long soloNextTime, teamNextTime, serverTime; }
    [Serializable] public class WbRewardPreview { public string rank; public string[] rewards; }
    [Serializable] public class WbRules { public long activityId; public string ruleText; public WbRewardPreview[] rewardPreview; }
    [Serializable] public class WbStatePush { public long activityId, curHp, maxHp; public int status, onlineCount; }
    [Serializable] public class WbNotice { public int noticeType; public string text; public long activityId; }

    /// <summary>
    /// Carries a numeric Code beside the message. Every throw in this file passes -3.
    /// </summary>
    public sealed class WbException : Exception
    {
        public readonly int Code;
        public WbException(int code, string message) : base(message) { Code = code; }
    }

    /// <summary>单个 sessionId 的确定性账本。只有明确已接受的请求才确认伤害；不定结果封锁后续上报。</summary>
    public sealed class WbBattleLedger
    {
        /// <summary>
        /// The ledger holds state for one session only. A recovery snapshot for any other sessionId
        /// is rejected in the constructor.
        /// </summary>
        public readonly string SessionId;
        public readonly int MaxRounds;
        public readonly bool Team, Reporter;

        /// <summary>
        /// ReportedRound is the last round whose damage was confirmed. AttemptedRound is the
        /// highest round passed to BeginRound, so it can run one ahead while a report is in flight.
        /// </summary>
        public int ReportedRound { get; private set; }
        public int AttemptedRound { get; private set; }
        /// <summary>
        /// Damage gathered by AddDamage and not yet confirmed. ConfirmRound or ConfirmHit moves it
        /// into TotalDamage.
        /// </summary>
        public long PendingDamage { get; private set; }
        public long TotalDamage { get; private set; }
        /// <summary>
        /// Once set, this blocks AddDamage, BeginRound, CompleteBoundary and BeginEnd until
        /// ConfirmRecovery clears it.
        /// </summary>
        public bool Uncertain { get; private set; }
        public bool EndAttempted { get; private set; }
        public bool Aborted { get; private set; }

        /// <summary>
        /// A maxRounds of 0 means no round limit. With a recovery snapshot, TotalDamage and both
        /// round counters start from the server's figures and PendingDamage starts at zero. For
        /// example, rounds = 3 means the next BeginRound must pass 4 or higher.
        /// </summary>
        public WbBattleLedger(string sessionId, bool team, bool reporter, int maxRounds = 10, WbReconnect recovery = null)
        {
            if (maxRounds < 0) throw new ArgumentOutOfRangeException(nameof(maxRounds));
            SessionId = sessionId; Team = team; Reporter = reporter; MaxRounds = maxRounds;
            if (recovery != null)
            {
                // The snapshot is refused if it names another session, has negative values, or has
                // more rounds than the limit allows. ackedSeq is only checked for being
                // non-negative.
                if (recovery.sessionId != sessionId || recovery.confirmedDamage < 0 || recovery.rounds < 0 ||
                    recovery.rounds > maxRounds || recovery.ackedSeq < 0) throw new WbException(-3, "接管进度无效");
                TotalDamage = recovery.confirmedDamage;
                AttemptedRound = ReportedRound = recovery.rounds;
            }
        }

        public bool UnlimitedRounds => MaxRounds == 0;
        /// <summary>
        /// With MaxRounds 10, rounds 1 to 10 are allowed and 11 is not. With MaxRounds 0, any round
        /// of 1 or more is allowed.
        /// </summary>
        public bool AllowsRound(int round) => round >= 1 && (UnlimitedRounds || round <= MaxRounds);
        /// <summary>
        /// Always false when there is no limit. With MaxRounds 10 it is true from round 10 onward.
        /// </summary>
        public bool ReachedRoundLimit(int round) => !UnlimitedRounds && round >= MaxRounds;

        public void AddDamage(long damage)
        {
            // Non-reporting ledgers and ledgers that are ending, uncertain or aborted drop damage
            // silently. The checked addition throws OverflowException instead of wrapping past
            // long.MaxValue.
            if (damage > 0 && Reporter && !EndAttempted && !Uncertain && !Aborted) PendingDamage = checked(PendingDamage + damage);
        }

        public long BeginRound(int round)
        {
            // Round numbers must rise strictly, so a retry with the same round throws even if the
            // earlier report failed. The caller has to go through MarkUncertain and the recovery
            // path instead.
            if (!Reporter || Uncertain || Aborted || EndAttempted || round <= AttemptedRound || !AllowsRound(round))
                throw new InvalidOperationException("本回合不可重复上报");
            AttemptedRound = round;
            // Returns the pending total without clearing it. PendingDamage clears only when the
            // caller confirms the round.
            return PendingDamage;
        }

        public void ConfirmRound()
        {
            // No state check is made here. The caller calls this only after the server has
            // accepted the amount that BeginRound returned.
            TotalDamage = checked(TotalDamage + PendingDamage);
            PendingDamage = 0;
            ReportedRound = AttemptedRound;
        }

        public void ConfirmHit(int round, long amount) => ConfirmHit(round, amount, amount);
        /// <summary>
        /// Handles partial acceptance. With 500 pending, ConfirmHit(r, 300, 250) leaves 200 pending
        /// and adds 250 to TotalDamage, and the 50 that was requested but not accepted is dropped.
        /// </summary>
        public void ConfirmHit(int round, long requested, long accepted)
        {
            if (requested < 0 || requested > PendingDamage || accepted < 0 || accepted > requested ||
                !AllowsRound(round)) throw new WbException(-3, "伤害确认进度不符");
            PendingDamage -= requested; TotalDamage = checked(TotalDamage + accepted);
        }
        public void CompleteBoundary(int round)
        {
            // 不能从已确认的进度倒退。
            if (PendingDamage != 0 || Uncertain || !AllowsRound(round)) throw new WbException(-3, "本回合伤害尚未确认");
            // Both counters take the larger of the current and given round. With ReportedRound 5,
            // CompleteBoundary(3) leaves both at 5.
            AttemptedRound = ReportedRound = Math.Max(ReportedRound, round);
        }
        /// <summary>
        /// Only clears the flag. Pending damage and the round counters keep whatever values they
        /// had.
        /// </summary>
        public void ConfirmRecovery() => Uncertain = false;

        public void MarkUncertain() => Uncertain = true;
        public void AbortBeforeCombat() => Aborted = true;

        /// <summary>
        /// One-shot: true only on the first call by a reporter in a usable state. After that,
        /// AddDamage ignores new damage and BeginRound throws.
        /// </summary>
        public bool BeginEnd()
        {
            if (!Reporter || EndAttempted || Uncertain || Aborted) return false;
            EndAttempted = true; return true;
        }
    }

    public static class WorldBossReceiptCheckpoint
    {
        public static void Save(SavePlayer expected)
        {
            // Refuses to write unless the game is online with a server id, the save belongs to the
            // logged-in account, and the current save object is the very instance the caller
            // expected. This stops a result from being written into another account's save.
            if (!SaveManager.OnlineMode || NetSession.ServerId <= 0 ||
                !SaveManager.SaveBelongsToCurrentAccount() || SaveManager.OnlineAccountId != NetSession.AccountId ||
                !ReferenceEquals(SaveManager.GetSavePlayer(), expected)) throw new WbException(-3, "存档归属已变化，未写入操作结果");
            PositionSync.Apply(expected);
            // For account 42 the path is DataOnline_42.save under persistentDataPath. The file
            // name depends only on the account id.
            string path = Path.Combine(Application.persistentDataPath, "DataOnline_" + NetSession.AccountId + ".save");
            string temp = path + ".wb-tmp";
            try
            {
                // The full save is written to a side file first, so a failed write leaves the
                // existing save file untouched.
                using (FileStream stream = new FileStream(temp, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(stream, expected);
                    // Flush(true) also asks the OS to flush its buffers to disk before the swap.
                    stream.Flush(true);
                }
                // File.Replace swaps the new file in and keeps the previous save as .wb-backup. On
                // the first write there is nothing to replace, so the file is moved into place
                // instead.
                if (File.Exists(path)) File.Replace(temp, path, path + ".wb-backup"); else File.Move(temp, path);
            }
            catch { if (File.Exists(temp)) File.Delete(temp); throw; }
            // By this point the local file is already written, so a cloud push failure is only
            // logged and the method still returns normally.
            try { CloudSaveManager.MarkDirtyAndPushSoon(); }
            catch (Exception ex) { Debug.LogWarning("[WorldBoss] 操作结果已落本地，云端同步待重试：" + ex.Message); }
        }

        /// <summary>
        /// 把服务端回执里发放的经验（以及金币）记入存档：存活队员各得 expGranted，每张回执只记一次，
        /// 记完后写检查点；写检查点失败则撤回。
        /// </summary>
        public static bool ApplyExperience(SavePlayer save, DzResult r, string receipt, Action checkpoint)
        {
            // The gold check leaves room within int.MaxValue. For example, with 2,147,483,000 gold
            // held, any goldGranted above 647 throws here before anything changes.
            if (save == null || r == null || !r.ok || string.IsNullOrEmpty(receipt) || r.expGranted < 0 || r.expGranted > int.MaxValue
                || r.goldGranted < 0 || r.goldGranted > int.MaxValue - Math.Max(0, save.gold))
                throw new WbException(-3, "结算经验回执不完整，请查询结果");
            if (r.expGranted == 0 && r.goldGranted == 0) return false;
            string stat = "wb_exp_receipt_" + receipt;
            // The per-receipt event stat makes a repeated receipt a no-op that returns false.
            if (save.GetEventStat(stat) > 0) return false;
            // Only actors with hp above zero gain experience. A null actor list counts as an empty
            // party, and gold and the stat are still recorded.
            System.Collections.Generic.List<ActorStat> alive = (save.actors ?? new System.Collections.Generic.List<ActorStat>())
                .Where(a => a != null && a.hp > 0).ToList();
            // The exp values and gold are recorded first so the catch block can put them back if
            // OnAddExp, the stat update or the checkpoint throws.
            int[] oldExp = alive.Select(a => a.exp).ToArray();
            int oldGold = save.gold;
            try
            {
                foreach (ActorStat actor in alive) actor.OnAddExp((int)r.expGranted);
                save.gold += (int)r.goldGranted;
                save.UpdateEventStat(stat, 1);
                checkpoint?.Invoke();
                return true;
            }
            catch
            {
                // Rolls back the exp fields, gold and the receipt stat, then rethrows so the
                // caller sees the failure.
                for (int i = 0; i < alive.Count; i++) alive[i].exp = oldExp[i];
                save.gold = oldGold;
                save.eventDic.Remove(stat);
                throw;
            }
        }

        public static bool ApplyTreasure(SavePlayer save, WbTreasureStatus status, WbTreasureReceipt r,
            string request, Action checkpoint)
        {
            // The receipt must match this request and status exactly: a sent reward, positive
            // record and mail ids, the same reward item, and a cost of one map and one shovel
            // under two different item ids.
            if (save == null || status == null || r == null || (!r.ok && !r.found) || !r.rewardSent ||
                r.recordId <= 0 || r.mailId <= 0 || r.reqId != request || r.rewardItemId != status.rewardItemId || r.rewardNum != 1 ||
                status.costMapNum != 1 || status.costShovelNum != 1 || string.IsNullOrEmpty(status.mapItemId) ||
                string.IsNullOrEmpty(status.shovelItemId) || status.mapItemId == status.shovelItemId)
                throw new WbException(-3, "寻宝回执不完整，材料未重复扣除，请查询结果");
            // Keyed by the server record id, so each record is deducted from the bag at most once.
            string stat = "wb_treasure_receipt_" + r.recordId;
            if (save.GetEventStat(stat) > 0) return false;
            WbConsume[] consume = r.consume ?? new WbConsume[0];
            // Exactly two consumption entries, each of quantity 1, one for the map item and one
            // for the shovel item.
            if (consume.Length != 2 || consume.Any(c => c == null || c.num != 1) ||
                consume.Count(c => c.itemId == status.mapItemId) != 1 || consume.Count(c => c.itemId == status.shovelItemId) != 1)
                throw new WbException(-3, "寻宝扣耗回执不符，未修改背包");
            // The stock check covers every entry except the map entry. The shovel must be present
            // in the bag in enough quantity across all stacks.
            foreach (WbConsume c in consume)
                if (c.itemId != status.mapItemId && save.items.Where(i => i != null && i.id == c.itemId && i.num > 0).Sum(i => (long)i.num) < c.num)
                    throw new WbException(-3, "寻宝材料与回执不一致，请联系管理员核对，奖励不会重复领取");
            // Stacks are changed in place and emptied stacks are removed, so both the list and
            // each stack's count are saved for rollback.
            System.Collections.Generic.List<ItemInstance> oldItems = save.items.ToList();
            int[] oldNums = oldItems.Select(i => i == null ? 0 : i.num).ToArray();
            bool hadStat = save.eventDic.ContainsKey(stat);
            try
            {
                foreach (WbConsume c in consume)
                {
                    int left = c.num;
                    // Takes from stacks in list order until the quantity is met. A stack holding 1
                    // that gives up its 1 drops to 0 and is removed from the bag.
                    foreach (ItemInstance item in save.items.Where(i => i != null && i.id == c.itemId && i.num > 0).ToArray())
                        { int take = Math.Min(left, item.num); item.num -= take; left -= take; if (item.num == 0) save.items.Remove(item); if (left == 0) break; }
                }
                save.UpdateEventStat(stat, 1); checkpoint();
                return true;
            }
            catch
            {
                save.items.Clear(); save.items.AddRange(oldItems);
                for (int i = 0; i < oldItems.Count; i++) if (oldItems[i] != null) oldItems[i].num = oldNums[i];
                // A stat that existed before must have been 0 or less, since a positive value
                // returned earlier. Rollback resets it to 0; otherwise the key is removed.
                if (hadStat) save.UpdateEventStat(stat, 0); else save.eventDic.Remove(stat);
                throw;
            }
        }
    }

    /// <summary>弱点以及 MISS 下的屏障、基础攻击。</summary>
    public sealed class WorldBossRemnant : MonoBehaviour
    {
        /// <summary>
        /// Battlers with either of these config ids count as remnants. Build registers its configs
        /// under the same ids.
        /// </summary>
        public const string MarshId = "WB_PRELUDE_MARSH_V2";
        public const string HospitalId = "WB_PRELUDE_HOSPITAL_V2";
        private WbRemnantNumbers numbers;
        /// <summary>
        /// Round is the last round the shield was raised. Shield is 1 while raised and 0 once
        /// broken.
        /// </summary>
        public int Round { get; private set; }
        public int Shield { get; private set; }
        public AttackProperty Weakness { get; private set; }

        public static bool IsRemnant(Battler b) => b != null && b.enemyConfig != null && (b.enemyConfig.id == MarshId || b.enemyConfig.id == HospitalId);
        /// <summary>
        /// Does nothing for non-remnants or when the matching numbers are missing or not ready. It
        /// reuses existing components, so calling it twice on one battler is harmless.
        /// </summary>
        public static void Attach(Battler b)
        {
            if (!IsRemnant(b)) return;
            var settings = WorldBossPreludeSettings.Load();
            var n = b.enemyConfig.id == MarshId ? settings?.marsh : settings?.hospital;
            if (n == null || !n.Ready) return;
            var r = b.GetComponent<WorldBossRemnant>();
            if (r == null) r = b.gameObject.AddComponent<WorldBossRemnant>();
            // The marsh remnant is weak to Fire and the hospital remnant to Ice.
            r.Weakness = b.enemyConfig.id == MarshId ? AttackProperty.Fire : AttackProperty.Ice;
            r.numbers = n;
            // 残影只使用外配置数值，不带传说词条与周目加成。
            b.legendLevel = 0; b.legendAffixId = null; b.zhoumuNum = 0;
            var look = b.GetComponent<WorldBossAppearance>();
            if (look == null) look = b.gameObject.AddComponent<WorldBossAppearance>();
            // WorldBossAppearance is added if missing and configured from the loaded art asset.
            look.Configure(b, WorldBossArt.Load());
        }
        public static void BeginRound(BattleManager manager, int round)
        {
            // Raises the shield on every remnant for the new round and adds the battle HUD once,
            // the first time a remnant is present.
            foreach (Battler b in manager.battlers.Where(IsRemnant)) b.GetComponent<WorldBossRemnant>()?.Recast(round);
            if (manager.battlers.Any(IsRemnant) && manager.GetComponent<WorldBossBattleHud>() == null) manager.gameObject.AddComponent<WorldBossBattleHud>();
        }
        /// <summary>
        /// Only a higher round raises the shield. If it was broken in round 2, another call for
        /// round 2 leaves it at 0, and a call for round 3 restores it to 1.
        /// </summary>
        public void Recast(int round) { if (round > Round) { Round = round; Shield = 1; } }
        /// <summary>
        /// Returns false once the shield is down, so the hit goes through normally. While it is up,
        /// every hit is swallowed, and only a non-miss hit with a command and the weakness element
        /// breaks it, setting amount to 1.
        /// </summary>
        public bool Absorb(object command, AttackProperty property, int damage, bool miss, out int amount)
        {
            amount = 0;
            if (Shield <= 0) return false;
            if (Shield > 0 && command != null && !miss && property == Weakness) { amount = 1; Shield = 0; }
            return true;
        }

        public static bool HandleHit(DamageInput hit, Action done)
        {
            var r = hit.defer == null ? null : hit.defer.GetComponent<WorldBossRemnant>();
            if (r == null) return false;
            // Element scaling is applied before the shield check. On the false path the caller
            // carries on with the already scaled damage.
            if (r.numbers != null) hit.damage = r.numbers.ElementDamage(hit.damage, DataUtil.GetAttackTypeByDamageType(hit.type));
            int amount;
            if (!r.Absorb(hit.bc, DataUtil.GetAttackTypeByDamageType(hit.type), hit.damage, hit.isMiss, out amount))
            {
                // A landed hit after the shield is gone plays the normal impact. Returning false
                // hands damage handling back to the caller.
                if (!hit.isMiss && hit.damage > 0) hit.defer.GetComponent<WorldBossAppearance>()?.Impact(false);
                return false;
            }
            // Hits blocked or broken by the shield play the shielded impact variant. Misses play
            // none.
            if (!hit.isMiss && (r.Shield > 0 || amount > 0)) hit.defer.GetComponent<WorldBossAppearance>()?.Impact(true);
            // The text is chosen in order: a miss first, then a broken shield, then the shield's
            // current state.
            string text = hit.isMiss ? "攻击未命中" : amount > 0 ? "护盾击破！" : r.Shield == 0 ? "本次攻击仅破盾" : "属性不符";
            WorldBossBattleHud.FloatText(hit.defer, text);
            BattleMsgPanel panel = BattleMsgPanel.GetInstance();
            // Without a message panel the callback runs at once. Otherwise it runs when the panel
            // closes, so the battle waits for the message.
            if (panel == null) done?.Invoke();
            else panel.Open(text, false, () => done?.Invoke(), false);
            return true;
        }

        /// <summary>
        /// Each call makes a new config object from the template and throws if the numbers, the art
        /// or the template are not ready.
        /// </summary>
        public static EnemyConfig Build(bool hospital)
        {
            var settings = WorldBossPreludeSettings.Load();
            var n = hospital ? settings?.hospital : settings?.marsh;
            if (n == null || !n.Ready) throw new WbException(-3, n == null ? "残影数值尚未配置，暂不可挑战" : n.UnavailableReason);
            var art = WorldBossArt.Load();
            if (art == null || !art.Ready) throw new WbException(-3, "BOSS战斗外观资源未就绪");
            EnemyConfig template = settings.remnantTemplate == null ? null : settings.remnantTemplate.GetComponent<EnemyConfig>();
            if (template == null) throw new WbException(-3, "残影基础资源缺失");
            GameObject root = UnityEngine.Object.Instantiate(template.gameObject);
            // The clone is deactivated right away so it serves as an inactive config holder. In
            // play mode it also survives scene loads.
            root.SetActive(false);
            if (Application.isPlaying) UnityEngine.Object.DontDestroyOnLoad(root);
            EnemyConfig cfg = root.GetComponent<EnemyConfig>();
            cfg.id = hospital ? HospitalId : MarshId; cfg.hpMax = n.hp; cfg.atk = n.atk; cfg.def = n.def; cfg.speed = n.speed;
            n.ApplyDetails(cfg);
            // The remnant gets no item drops and no starting buffs, and its single action is the
            // elemental attack built below.
            cfg.getItemList = new System.Collections.Generic.List<EnemyGetItem>();
            cfg.startBuff = new System.Collections.Generic.List<StringIntConfig>();
            GameObject action = new GameObject("RemnantElementalAttack");
            action.transform.SetParent(root.transform, false);
            action.AddComponent<WorldBossRemnantAction>().hospital = hospital;
            cfg.enemyActionObj = new System.Collections.Generic.List<GameObject> { action };
            art.Apply(cfg);
            // Registers the config and name under the fixed id, replacing any earlier entry. When
            // displayName is empty, a built-in name for the chosen remnant is used.
            DataUtil.enemyConfigDic[cfg.id] = cfg; DataUtil.nameDataDic[cfg.id] = new NameXmlData(cfg.id, string.IsNullOrEmpty(n.displayName) ? (hospital ? "陆青鱼残影·怒火" : "陆青鱼残影·衰毒") : n.displayName);
            return cfg;
        }
    }

    public sealed class WorldBossRemnantAction : MonoBehaviour, I_Action
    {
        public bool hospital;
        /// <summary>
        /// The coroutine runs on the BattleManager instance rather than on this component.
        /// </summary>
        public void Excute(BattleCommand command, UnityAction done) => BattleManager.GetInstance().StartCoroutine(Attack(command, done));
        private static DamageInput CreateDamage(BattleCommand command, Battler target, bool hospital)
        {
            // atkFix is reset before each damage is built. Hospital attacks deal Fire damage and
            // marsh attacks deal Laser damage.
            command.atkFix = 0;
            return new DamageInput(command, target, hospital ? DamageType.Fire : DamageType.Laser);
        }
        private IEnumerator Attack(BattleCommand command, UnityAction done)
        {
            BattleManager bm = BattleManager.GetInstance();
            // Only living player battlers are targets. The hospital remnant strikes one of them
            // chosen at random, and the marsh remnant strikes all of them.
            System.Collections.Generic.List<Battler> targets = bm.battlers.Where(b => b.battlerTeam == BattlerTeam.Player && b.GetHp() > 0).ToList();
            if (hospital && targets.Count > 0) targets = new System.Collections.Generic.List<Battler> { targets[UnityEngine.Random.Range(0, targets.Count)] };
            command.targets = targets;
            // The attack visual plays in full before any damage is applied.
            yield return WorldBossRemnantVisual.Play(command.user, targets, hospital ? AttackProperty.Fire : AttackProperty.Laser);
            foreach (Battler target in targets)
            {
                // Damage is applied one target at a time. Each target waits until
                // HandleDamageCommon reports completion before the next begins.
                bool finished = false;
                DamageInput damage = CreateDamage(command, target, hospital);
                ActionUtil.HandleDamageCommon(command.user, target, null, false, damage, () => finished = true);
                while (!finished) yield return null;
            }
            // With no living targets, only the visual plays before the action reports completion.
            done?.Invoke();
        }
    }
}
