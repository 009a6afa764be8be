/*
 * Holds one tank's chassis, its fixed slots (five weapon, two electronic, two mobility), and its
 * cargo and ammo lists, and derives weight capacity, hit and dodge bonuses, defense and repair
 * cost from them. In battle, InitOnBattleStart must run first: it fills hidespList with the
 * chassis and each slotted part that is not Broken. OnGetOverDamage then draws random entries from
 * that list, lowers their durability and moves them from OK to Injure to Broken. Breaks are
 * recorded in a static list shared by all tanks, and RestoreBattleBrokenParts puts back each
 * part's earlier state once the battle ends. Outside battle, IsNeedRepair, GetRepaiGold and
 * HandleRepairAll check, price and clear any non-OK state on the chassis and slotted parts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Marked [Serializable] for Unity. Newtonsoft.Json also writes these fields: it includes the
/// [JsonProperty] internals and leaves out hidespList.
/// </summary>
[System.Serializable]
public class TankStat
{
    // 本场战斗中被打成「破防（失效）」的部件；战斗结束后统一恢复为战前状态
    private class BattleBrokenPart
    {
        public TankStat tankStat;   // 所属坦克
        public ItemInstance itemInstance; // 部件（底盘为 null）
        public int tehpBefore;      // 破防前的耐久
        public TankEquipSituation situBefore; // 破防前的状态
    }

    /// <summary>
    /// Shared by every tank and kept across hits until RestoreBattleBrokenParts swaps it out. It
    /// holds at most one record per tank and part, with the chassis keyed by a null itemInstance.
    /// </summary>
    private static List<BattleBrokenPart> _battleBrokenParts = new List<BattleBrokenPart>();

    /// <summary>
    /// Leaves every field at its initializer: empty slots, itemMax and ammoMax of 6, sp 0, and no
    /// config lookup.
    /// </summary>
    public TankStat()
    {
    }

    /// <summary>
    /// Keeps the first record for a given tank and part and ignores later calls for it, so the
    /// stored state is the one from before the first break. Matching is by reference, not by id, so
    /// two tanks holding equal items stay separate.
    /// </summary>
    private static void RecordBattleBrokenPart(TankEquipHideSp part, TankEquipSituation situBefore, int tehpBefore)
    {
        if (part == null || part.tankStat == null)
        {
            return;
        }

        for (int i = 0; i < _battleBrokenParts.Count; i++)
        {
            BattleBrokenPart r = _battleBrokenParts[i];
            if (ReferenceEquals(r.tankStat, part.tankStat) && ReferenceEquals(r.itemInstance, part.itemInstance))
            {
                return;
            }
        }

        BattleBrokenPart record = new BattleBrokenPart();
        record.tankStat = part.tankStat;
        record.itemInstance = part.itemInstance;
        record.tehpBefore = tehpBefore;
        record.situBefore = situBefore;
        _battleBrokenParts.Add(record);
    }

    // 战斗结束恢复
    internal static void RestoreBattleBrokenParts()
    {
        if (_battleBrokenParts.Count <= 0)
        {
            return;
        }

        // The list is swapped out before the loop. Records added while restoring therefore go to
        // the new list, and the next battle starts empty even if a record throws.
        List<BattleBrokenPart> snapshot = _battleBrokenParts;
        _battleBrokenParts = new List<BattleBrokenPart>();
        for (int i = 0; i < snapshot.Count; i++)
        {
            BattleBrokenPart record = snapshot[i];
            try
            {
                if (record.tankStat == null)
                {
                    continue;
                }

                if (record.itemInstance == null)
                {
                    // 底盘：没有独立的 ItemInstance
                    record.tankStat.tankSituation = record.situBefore;
                }
                else
                {
                    record.itemInstance.tankSituation = record.situBefore;
                }

                // tehpBefore is only reported here; no durability value is written back.
                Debug.Log(string.Format(
                    "[部件破防] 战斗结束恢复：{0}（状态回 {1}；破防前耐久 {2}）",
                    PartDisplayName(record.tankStat, record.itemInstance),
                    record.situBefore,
                    record.tehpBefore));
            }
            catch (Exception ex)
            {
                // A failing record is logged and skipped, and the remaining records are still
                // restored.
                Debug.LogWarning("[部件破防] 恢复失败：" + ex.Message);
            }
        }
    }

    /// <summary>
    /// Joins the tank name to the part name, or to a chassis suffix when itemInstance is null. It
    /// falls back to "?" for a missing tank and to the raw item id when the name lookup throws.
    /// </summary>
    private static string PartDisplayName(TankStat tankStat, ItemInstance itemInstance)
    {
        string tankName = tankStat != null ? StringUtil.GetTankName(tankStat.id) : "?";
        if (itemInstance == null)
        {
            return tankName + "的底盘";
        }

        string itemName;
        try
        {
            itemName = StringUtil.GetNameById(itemInstance.id);
        }
        catch
        {
            itemName = itemInstance.id;
        }

        return tankName + "的" + itemName;
    }

    // 本场首次命中前的 tehp；未记录时返回 -1
    private static int GetPreHitTehp(TankEquipHideSp part)
    {
        if (part == null || part.preHitTehp < 0)
        {
            return -1;
        }

        return part.preHitTehp;
    }

    /// <summary>
    /// Logs the damage that broke the part next to the current PartBreakMinDamage threshold, shown
    /// with up to two decimals.
    /// </summary>
    private static void LogPartBroken(TankEquipHideSp part, int overDamage)
    {
        Debug.Log(string.Format(
            "[部件破防] {0} 被 {1} 点伤害打穿（门槛 {2:0.##}）→ 本场失效，战斗结束恢复",
            PartDisplayName(part.tankStat, part.itemInstance),
            overDamage,
            BattleTuning.PartBreakMinDamage));
    }

    // 战斗开始  部件存活状态
    internal void InitOnBattleStart(ActorStat actorStat)
    {
        // A fresh list each battle drops the previous battle's entries. Parts already Broken are
        // left out, so they cannot be chosen as hit targets.
        this.hidespList = new List<TankEquipHideSp>();
        // The actor's tank level is passed to every entry, the chassis included.
        int lvl = actorStat.GetTankLevel();

        //火炮挂载
        foreach (ItemInstance ele1 in this.holes)
        {
            if (ele1 != null && ele1.tankSituation != TankEquipSituation.Broken)
            {
                this.hidespList.Add(new TankEquipHideSp(this, ele1, lvl));
            }
        }

        //电子部件挂载
        foreach (ItemInstance ele2 in this.computer)
        {
            if (ele2 != null && ele2.tankSituation != TankEquipSituation.Broken)
            {
                this.hidespList.Add(new TankEquipHideSp(this, ele2, lvl));
            }
        }
        //机动部件挂载
        foreach (ItemInstance ele3 in this.engine)
        {
            if (ele3 != null && ele3.tankSituation != TankEquipSituation.Broken)
            {
                this.hidespList.Add(new TankEquipHideSp(this, ele3, lvl));
            }
        }

        // 底盘本体
        if (this.tankSituation != TankEquipSituation.Broken)
        {
            // The chassis uses the overload without an ItemInstance. That null item is what
            // RecordBattleBrokenPart and RestoreBattleBrokenParts treat as the chassis.
            this.hidespList.Add(new TankEquipHideSp(this, lvl));
        }
    }

    /// <summary>
    /// Builds a tank from tankConfigDic[dipanId]; the indexer throws KeyNotFoundException for an
    /// unknown id. With idRandom the instance id comes from StringUtil.GetRandomTankId; otherwise
    /// it equals the chassis id.
    /// </summary>
    public TankStat(string dipanId, bool idRandom = false)
    {
        this.dipanId = dipanId;
        if (idRandom)
        {
            this.id = StringUtil.GetRandomTankId(dipanId);
        }
        else
        {
            this.id = dipanId;
        }
        TankConfig tankConfig = DataUtil.tankConfigDic[this.dipanId];
        this.itemMax = tankConfig.initItemMax;
        this.ammoMax = tankConfig.initAmmoMax;
        // Config arrays are copied by index into the fixed slot arrays, so slot i gets the weapon
        // type and starting part listed at position i. An empty or null config entry leaves the
        // slot null.
        for (int i = 0; i < tankConfig.tankWeaponTypes.Length; i++)
        {
            this.holeTypes[i] = tankConfig.tankWeaponTypes[i];
        }

        for (int j = 0; j < tankConfig.holes.Length; j++)
        {
            if (!string.IsNullOrEmpty(tankConfig.holes[j]))
            {
                this.holes[j] = new ItemInstance(tankConfig.holes[j], 1, false, 0, 0);
                if (tankConfig.holesAffixStar != null && j < tankConfig.holesAffixStar.Length
                    && tankConfig.holesAffixStar[j] > 0)
                {
                    // An affix is rolled only when the config gives this hole a star above 0. If
                    // the returned affix id is empty, the part gets no affix.
                    string affixId = DataUtil.GetRandomAffixId(this.holes[j].itemType);
                    if (!string.IsNullOrEmpty(affixId))
                    {
                        this.holes[j].affixId = affixId;
                        this.holes[j].affixStar = tankConfig.holesAffixStar[j];
                    }
                }
            }
        }
        for (int k = 0; k < tankConfig.computer.Length; k++)
        {
            if (!string.IsNullOrEmpty(tankConfig.computer[k]))
            {
                this.computer[k] = new ItemInstance(tankConfig.computer[k], 1, false, 0, 0);
            }
        }
        for (int l = 0; l < tankConfig.engine.Length; l++)
        {
            if (!string.IsNullOrEmpty(tankConfig.engine[l]))
            {
                this.engine[l] = new ItemInstance(tankConfig.engine[l], 1, false, 0, 0);
            }
        }
        this.tankCEType = tankConfig.tankCEType;
        // sp is filled last because GetSpMax depends on the weight of the parts placed above. The
        // tank starts at full sp.
        this.sp = this.GetSpMax();
    }

    /// <summary>
    /// Keeps, in their list order, the cargo items whose itemType is any of the given types. With
    /// no types given, the result is empty.
    /// </summary>
    internal List<ItemInstance> GetItemByTypes(params ItemType[] itemTypes)
    {
        List<ItemInstance> list =
            this.items.Where((ItemInstance i) => itemTypes.Contains(i.itemType)).ToList<ItemInstance>();
        return list;
    }

    internal (List<ItemInstance>, int) GetItemByTypesByPage(int pageNum, int pageCount, params ItemType[] itemTypes)
    {
        List<ItemInstance> itemByTypes = this.GetItemByTypes(itemTypes);
        if (itemByTypes.Count == 0)
        {
            // An empty result still reports one page.
            return (new List<ItemInstance>(), 1);
        }

        // Pages are zero-based. Example: with 7 matching items and pageCount 3, page 2 gives start
        // 6 and end min(7, 9) = 7, so one item, and totalPage is ceil(7/3) = 3. A page past the
        // end gives start >= end and an empty list.
        int start = pageNum * pageCount;
        int end = Mathf.Min(itemByTypes.Count, (pageNum + 1) * pageCount);
        List<ItemInstance> list = new List<ItemInstance>();
        for (int i = start; i < end; i++)
        {
            list.Add(itemByTypes[i]);
        }

        int totalPage = (int)Math.Ceiling(itemByTypes.Count / (float)pageCount);
        return (list, totalPage);
    }

    internal (List<ItemInstance>, int) GetAmmoByPage(int pageNum, int pageCount)
    {
        // Same paging as GetItemByTypesByPage, applied to the ammo list itself without filtering.
        List<ItemInstance> itemByTypes = this.ammos;
        if (itemByTypes.Count == 0)
        {
            return (new List<ItemInstance>(), 1);
        }

        int start = pageNum * pageCount;
        int end = Mathf.Min(itemByTypes.Count, (pageNum + 1) * pageCount);
        List<ItemInstance> list = new List<ItemInstance>();
        for (int i = start; i < end; i++)
        {
            list.Add(itemByTypes[i]);
        }

        int totalPage = (int)Math.Ceiling(itemByTypes.Count / (float)pageCount);
        return (list, totalPage);
    }


    internal int GetSpMax()
    {
        float weightMax = this.GetWeightMax();
        float weightNow = this.GetWeightNow(false);
        // Spare load in hundredths: engine capacity minus current weight without sp, times 100,
        // rounded and floored at 0. Example: capacity 12.5 and weight 10.2 give 230. sp is
        // excluded from the weight so it cannot shrink its own ceiling.
        int spMax = MathUtil.RoundInt((weightMax - weightNow) * 100f);
        return Math.Max(0, spMax);
    }
    
    internal string GetTankName() => ActorNameLookup.Of(this.id);

    /// <summary>
    /// Capacity comes only from engine slots whose item data is found, and each engine reports its
    /// value for this chassis. With no engines, the capacity is 0.
    /// </summary>
    internal float GetWeightMax()
    {
        float num = 0f;
        for (int i = 0; i < this.engine.Length; i++)
        {
            if (engine[i] != null && DataUtil.TryGetItemData(engine[i].id, out var ie))
            {
                num += ie.GetEngineWeightMax(dipanId, engine[i]);
            }
        }

        return num;
    }

    /// <summary>
    /// Sums the weights of the chassis, weapon, electronic and mobility slots and the cargo. When
    /// includeSp is true it also adds sp, converted back from hundredths. Ammo is not counted here.
    /// </summary>
    internal float GetWeightNow(bool includeSp = true)
    {
        float num = 0f;
        if (includeSp)
        {
            num += this.sp / 100f;
        }

        num += GetDipanWeight();
        for (int i = 0; i < this.holes.Length; i++)
        {
            if (this.holes[i] != null)
            {
                num += GetTankEquipWeight(this.holes[i]);
            }
        }

        for (int j = 0; j < this.computer.Length; j++)
        {
            if (this.computer[j] != null)
            {
                num += GetTankEquipWeight(this.computer[j]);
            }
        }

        for (int k = 0; k < this.engine.Length; k++)
        {
            if (this.engine[k] != null)
            {
                // Mobility parts report their weight from the instance rather than through
                // GetTankEquipWeight.
                num += this.engine[k].GetEngineWeight();
            }
        }

        for (int l = 0; l < this.items.Count; l++)
        {
            if (this.items[l] != null)
            {
                num += GetTankEquipWeight(this.items[l]);
            }
        }

        return num;
    }

    private float GetTankEquipWeight(ItemInstance item)
    {
        // An unknown item id weighs nothing instead of throwing.
        if (!DataUtil.TryGetItemData(item.id, out var data))
        {
            return 0f;
        }

        return EquipmentDevourCombat.Weight(data, item);
    }

    internal bool IsFullItem()
    {
        return this.items.Count >= this.itemMax;
    }

    internal bool IsFullSP()
    {
        // The maximum is recomputed on each call, so a change in load moves it. Extra cargo lowers
        // the maximum and can leave sp above it.
        return this.sp >= this.GetSpMax();
    }

    /// <summary>
    /// Adds value without clamping, so sp may pass the maximum or go below zero. Returns true once
    /// sp is at or above the current maximum.
    /// </summary>
    internal bool OnAddSp(int value)
    {
        bool result = false;
        this.sp += value;
        int spMax = this.GetSpMax();
        if (this.sp >= spMax)
        {
            result = true;
        }

        return result;
    }

    /// <summary>
    /// Sums the hit bonus of electronic parts that are not Broken. An Injure part gives half, by
    /// integer division, so 15 becomes 7. Parts without item data add nothing.
    /// </summary>
    internal int GetHit()
    {
        int result = 0;
        for (int i = 0; i < this.computer.Length; i++)
        {
            if (this.computer[i] != null && this.computer[i].tankSituation != TankEquipSituation.Broken)
            {
                if (DataUtil.TryGetItemData(this.computer[i].id, out var ee))
                {
                    if (this.computer[i].tankSituation == TankEquipSituation.Injure)
                    {
                        result += ee.hit / 2;
                    }
                    else
                    {
                        result += ee.hit;
                    }
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Applies the same rule as GetHit to the miss value.
    /// </summary>
    internal int GetMiss()
    {
        int result = 0;
        for (int i = 0; i < this.computer.Length; i++)
        {
            if (this.computer[i] != null && this.computer[i].tankSituation != TankEquipSituation.Broken)
            {
                if (DataUtil.TryGetItemData(this.computer[i].id, out var ee))
                {
                    if (this.computer[i].tankSituation == TankEquipSituation.Injure)
                    {
                        result += ee.miss / 2;
                    }
                    else
                    {
                        result += ee.miss;
                    }
                }
            }
        }

        return result;
    }

    // 单次部件受击：找一个随机参战部件扣耐久
    internal TankEquipHideSp OnGetOverDamage(int overDamage, bool forceBreak = false)
    {
        if (this.hidespList == null || this.hidespList.Count == 0)
        {
            return null;
        }

        // The target is uniform over the participating parts, since Random.Range with int bounds
        // excludes the upper one.
        TankEquipHideSp tankEquipHideSp = this.hidespList[Random.Range(0, this.hidespList.Count)];
        // The state from before this hit decides which transition applies below.
        TankEquipSituation olsitu = tankEquipHideSp.GetTankEquipSituation();

        // 单次伤害低于破防门槛时不扣耐久；否则记下本场首次命中前的耐久
        bool belowBreakThreshold = !forceBreak && BattleTuning.PartBreakMinDamage > 0f
                                   && overDamage < BattleTuning.PartBreakMinDamage;
        // Example: with a threshold of 5, a hit of 3 returns null and changes nothing. forceBreak,
        // or a threshold of 0 or less, disables this check.
        if (belowBreakThreshold)
        {
            return null;
        }
        // tehpBefore is the durability just before this hit. preHitTehp is set only on the first
        // counted hit, so it keeps the value from before the part was first worn down.
        int tehpBefore = tankEquipHideSp.tehp;
        if (tankEquipHideSp.preHitTehp < 0)
        {
            tankEquipHideSp.preHitTehp = tankEquipHideSp.tehp;
        }

        tankEquipHideSp.tehp -= overDamage;
        // A forced break skips the durability tests. The stored durability is the value right
        // before this hit for an OK part; otherwise it is the first-hit value when one was
        // recorded.
        if (forceBreak && olsitu != TankEquipSituation.Broken)
        {
            tankEquipHideSp.SetTankEquipSituation(TankEquipSituation.Broken);
            this.hidespList.Remove(tankEquipHideSp);
            int forcedSituBefore = GetPreHitTehp(tankEquipHideSp);
            int forcedTehpBefore = olsitu == TankEquipSituation.OK
                ? tehpBefore
                : forcedSituBefore >= 0 ? forcedSituBefore : tehpBefore;
            RecordBattleBrokenPart(tankEquipHideSp, olsitu, forcedTehpBefore);
            LogPartBroken(tankEquipHideSp, overDamage);
            BattleEventHooks.EmitPartState(this, tankEquipHideSp);
            return tankEquipHideSp;
        }

        // Returns the part only when its state changes, and null otherwise. From OK, at or below
        // tebroken the part breaks; otherwise at or below 0 it becomes Injure. tebroken is checked
        // first, so one big hit can skip Injure. Example with tebroken -50 and tehp 10: 25 damage
        // leaves -15 and Injure, and a further 40 leaves -55 and Broken.
        if (olsitu == TankEquipSituation.OK)
        {
            if (tankEquipHideSp.tehp <= tankEquipHideSp.tebroken)
            {
                tankEquipHideSp.SetTankEquipSituation(TankEquipSituation.Broken);
                // Removing the part keeps it from being hit again this battle. The record lets
                // RestoreBattleBrokenParts undo the break afterwards.
                this.hidespList.Remove(tankEquipHideSp);
                RecordBattleBrokenPart(tankEquipHideSp, olsitu, tehpBefore);
                LogPartBroken(tankEquipHideSp, overDamage);
                BattleEventHooks.EmitPartState(this, tankEquipHideSp);
                return tankEquipHideSp;
            }
            else if (tankEquipHideSp.tehp <= 0)
            {
                tankEquipHideSp.SetTankEquipSituation(TankEquipSituation.Injure);
                BattleEventHooks.EmitPartState(this, tankEquipHideSp);
                return tankEquipHideSp;
            }
        }
        else if (olsitu == TankEquipSituation.Injure)
        {
            // An injured part changes only when it reaches tebroken. Its record prefers the
            // first-hit durability over the value just before this hit.
            if (tankEquipHideSp.tehp <= tankEquipHideSp.tebroken)
            {
                tankEquipHideSp.SetTankEquipSituation(TankEquipSituation.Broken);
                this.hidespList.Remove(tankEquipHideSp);
                int injureSituBefore = GetPreHitTehp(tankEquipHideSp);
                RecordBattleBrokenPart(tankEquipHideSp, olsitu,
                    injureSituBefore >= 0 ? injureSituBefore : tehpBefore);
                LogPartBroken(tankEquipHideSp, overDamage);
                BattleEventHooks.EmitPartState(this, tankEquipHideSp);
                return tankEquipHideSp;
            }
        }

        return null;
    }

    internal bool IsNeedRepair()
    {
        // True when the chassis or any slotted part is not OK; cargo and ammo are not checked.
        if (this.tankSituation != TankEquipSituation.OK)
        {
            return true;
        }

        for (int i = 0; i < this.holes.Length; i++)
        {
            if (this.holes[i] != null && this.holes[i].tankSituation != TankEquipSituation.OK)
            {
                return true;
            }
        }

        for (int j = 0; j < this.computer.Length; j++)
        {
            if (this.computer[j] != null && this.computer[j].tankSituation != TankEquipSituation.OK)
            {
                return true;
            }
        }

        for (int k = 0; k < this.engine.Length; k++)
        {
            if (this.engine[k] != null && this.engine[k].tankSituation != TankEquipSituation.OK)
            {
                return true;
            }
        }

        return false;
    }

    internal void HandleRepairAll()
    {
        // Sets the chassis and every slotted part to OK, with no cost check here.
        this.tankSituation = TankEquipSituation.OK;
        for (int i = 0; i < this.holes.Length; i++)
        {
            if (this.holes[i] != null)
            {
                this.holes[i].tankSituation = TankEquipSituation.OK;
            }
        }

        for (int j = 0; j < this.computer.Length; j++)
        {
            if (this.computer[j] != null)
            {
                this.computer[j].tankSituation = TankEquipSituation.OK;
            }
        }

        for (int k = 0; k < this.engine.Length; k++)
        {
            if (this.engine[k] != null)
            {
                this.engine[k].tankSituation = TankEquipSituation.OK;
            }
        }
    }

    /// <summary>
    /// The chassis is priced from its config repairValue and each part from its item gold. Injure
    /// costs 5% and Broken 10% of that value, truncated per part. The total is scaled by
    /// consumeRate and rounded with Math.Round's default midpoint-to-even. Example: a broken
    /// chassis worth 1000 adds 100 and an injured part worth 250 adds 12, so 112 at rate 1.5 is
    /// 168.
    /// </summary>
    internal int GetRepaiGold(float consumeRate)
    {
        int num = 0;
        // The chassis goes through AddRepairGold in every state; an OK state adds 0.
        this.AddRepairGold(ref num, this.tankSituation, this.GetDipanValue(), "dipan");
        for (int i = 0; i < this.holes.Length; i++)
        {
            if (this.holes[i] != null && this.holes[i].tankSituation != TankEquipSituation.OK)
            {
                this.AddRepairGold(ref num, this.holes[i].tankSituation, this.GetEquipValue(this.holes[i]),
                    this.holes[i].id);
            }
        }

        for (int j = 0; j < this.computer.Length; j++)
        {
            if (this.computer[j] != null && this.computer[j].tankSituation != TankEquipSituation.OK)
            {
                this.AddRepairGold(ref num, this.computer[j].tankSituation, this.GetEquipValue(this.computer[j]),
                    this.computer[j].id);
            }
        }

        for (int k = 0; k < this.engine.Length; k++)
        {
            if (this.engine[k] != null && this.engine[k].tankSituation != TankEquipSituation.OK)
            {
                this.AddRepairGold(ref num, this.engine[k].tankSituation, this.GetEquipValue(this.engine[k]),
                    this.engine[k].id);
            }
        }

        return (int)Math.Round(num * consumeRate);
    }

    private int GetEquipValue(ItemInstance itemInstance)
    {
        // This is a dictionary indexer, so an unknown id throws KeyNotFoundException instead of
        // returning 0.
        return DataUtil.itemDataDic[itemInstance.id].gold;
    }

    private int GetDipanValue()
    {
        return DataUtil.tankConfigDic[this.dipanId].repairValue;
    }

    private void AddRepairGold(ref int value, TankEquipSituation tankSituation, int basevalue, string log)
    {
        // Any state other than Injure or Broken adds nothing.
        int num = 0;
        if (tankSituation == TankEquipSituation.Injure)
        {
            num = (int)(basevalue * 0.05f);
        }
        else if (tankSituation == TankEquipSituation.Broken)
        {
            num = (int)(basevalue * 0.1f);
        }

        value += num;
    }

    internal float GetComputerHitRate()
    {
        // Converts the summed percentage to a fraction, so 25 becomes 0.25.
        float num = this.GetHit() / 100f;
        return num;
    }

    internal float GetComputerMissRate()
    {
        float num = this.GetMiss() / 100f;
        return num;
    }

    /// <summary>
    /// Totals num across every ammo stack with this id, and gives 0 when none match.
    /// </summary>
    internal int GetTankAmmoHaveCount(string id)
    {
        int result = 0;
        List<ItemInstance> list =
            this.ammos.Where((ItemInstance b) => b.id.Equals(id)).ToList<ItemInstance>();
        if (list != null)
        {
            foreach (ItemInstance item in list)
            {
                result += item.num;
            }
        }

        return result;
    }

    internal int GetAmmoHaveNum()
    {
        // Counts across all stacks regardless of id, unlike GetTankAmmoHaveCount.
        int num = 0;
        if (this.ammos != null)
        {
            foreach (ItemInstance current in this.ammos)
            {
                num += current.num;
            }
        }

        return num;
    }

    /// <summary>
    /// Returns the first weapon slot whose part is OK, together with its index. Injure and Broken
    /// weapons are passed over, and (null, -1) means there is none.
    /// </summary>
    internal (ItemInstance, int) GetFirstTankWeaponItemInstance()
    {
        for (int i = 0; i < this.holes.Length; i++)
        {
            if (this.holes[i] != null && this.holes[i].tankSituation == TankEquipSituation.OK)
            {
                return (this.holes[i], i);
            }
        }

        return (null, -1);
    }

    internal float GetDipanWeight()
    {
        // A missing config gives weight 0. Rented tanks use the base weight without
        // dipanWeightChange.
        TankConfig tankConfigSafe = DataUtil.GetTankConfigSafe(this.dipanId);
        if (tankConfigSafe == null)
        {
            return 0f;
        }
        if (this.isRent)
        {
            return tankConfigSafe.weight;
        }
        return tankConfigSafe.weight + this.dipanWeightChange;
    }

    internal int GetDipanDef()
    {
        return GetDipanDef(this.dipanDefLevel);
    }

    internal int GetDipanDef(int level)
    {
        // A missing config gives 0, and rented tanks get the base def at any level. Otherwise each
        // level adds 5% of base. Example: def 30 at level 5 gives 30 + 150/20 = 37 in integers on
        // the no4 path, and (int)(30 * 1.25) = 37 on the float path.
        TankConfig tankConfigSafe = DataUtil.GetTankConfigSafe(this.dipanId);
        if (tankConfigSafe == null)
        {
            return 0;
        }
        if (this.isRent)
        {
            return tankConfigSafe.def;
        }
        if (this.dipanId == "no4")
        {
            return tankConfigSafe.def + tankConfigSafe.def * level / 20;
        }
        return (int)(tankConfigSafe.def * (1f + 0.05f * level));
    }

    public string id;

    public string dipanId;

    /// <summary>
    /// Stored in hundredths of a weight unit; GetWeightNow divides it by 100.
    /// </summary>
    public int sp;

    public TankEquipSituation tankSituation;

    public TankCEType tankCEType;

    public string locId;

    public float locX;

    public float locY;

    public string directionRecord;

    public bool isRent;

    /// <summary>
    /// [JsonProperty] makes Newtonsoft.Json serialize these internal fields, which it skips by
    /// default.
    /// </summary>
    [JsonProperty]
    internal int zhongsuan;

    [JsonProperty]
    internal int armorCD = 0;

    public float dipanWeightChange;

    public int dipanDefLevel;

    /// <summary>
    /// Five fixed weapon slots, where null means empty; holeTypes holds the weapon type for the
    /// same index.
    /// </summary>
    public ItemInstance[] holes = new ItemInstance[5];

    public TankWeaponType[] holeTypes = new TankWeaponType[5];

    public ItemInstance[] computer = new ItemInstance[2];

    public ItemInstance[] engine = new ItemInstance[2];

    /// <summary>
    /// IsFullItem checks against itemMax; the config constructor replaces both defaults.
    /// </summary>
    public int itemMax = 6;

    public int ammoMax = 6;

    public List<ItemInstance> items = new List<ItemInstance>();

    public List<ItemInstance> ammos = new List<ItemInstance>();
    /// <summary>
    /// Battle-only list rebuilt by InitOnBattleStart and left out of both Unity and Json
    /// serialization.
    /// </summary>
    [NonSerialized]
    [JsonIgnore]
    public List<TankEquipHideSp> hidespList = new List<TankEquipHideSp>();
}
