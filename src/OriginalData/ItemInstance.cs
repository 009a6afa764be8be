/*
 * ItemInstance holds the saved state of one item copy: its count, ammo, affix and star, engine
 * level and devour data. Its static definition is looked up through DataUtil by id, and the
 * getters combine the two. ItemInstanceIdNormalizer repairs a loaded save in this order: it pads
 * fixed-length slot arrays, normalizes each item, then removes repeated object references and
 * clears repeated instanceIds.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using UnityEngine;

[System.Serializable]
public class ItemInstance
{
    /// <summary>
    /// Caps affixStar in CanLevelUpLegend and divides the legend total when the star limit is
    /// worked out.
    /// </summary>
    public const int MaxEquipmentStar = 10;
    public string id;
    public string instanceId;
    public string dropToken;
    public ItemType itemType;
    public int num = 1;
    public TankEquipSituation tankSituation;
    /// <summary>
    /// -1 means the ammo count is not set yet; NormalizeAmmo replaces it with the weapon's
    /// capacity.
    /// </summary>
    public int ammoNum = -1;
    public bool canUseInBattle;
    public string affixId;
    public int affixStar;
    public bool toolEnabled;
    public int engineLevel;
    /// <summary>
    /// JsonIgnore keeps Newtonsoft.Json from writing devour data. OptionalField lets .NET formatter
    /// deserialization accept data that lacks it.
    /// </summary>
    [OptionalField]
    [JsonIgnore]
    internal int devourLevel;
    [OptionalField]
    [JsonIgnore]
    internal int[][] devourSteps;

    public ItemInstance()
    {

    }

    /// <summary>
    /// Copies every field, including instanceId and dropToken. The devourSteps array is shared by
    /// reference, not cloned. Two copies left in one save share an instanceId, which
    /// RepairDuplicateInstanceIds later clears on one of them.
    /// </summary>
    public ItemInstance(ItemInstance thatOne)
    {
        id = thatOne.id;
        instanceId = thatOne.instanceId; dropToken = thatOne.dropToken; itemType = thatOne.itemType; num = thatOne.num;
        tankSituation = thatOne.tankSituation;
        ammoNum = thatOne.ammoNum;
        canUseInBattle = thatOne.canUseInBattle;
        affixId = thatOne.affixId;
        affixStar = thatOne.affixStar;
        engineLevel = thatOne.engineLevel;
        toolEnabled = thatOne.toolEnabled;
        devourLevel = thatOne.devourLevel;
        devourSteps = thatOne.devourSteps;
    }

    /// <summary>
    /// An unknown id sets only id and num, and the item can be used in battle. Tank weapons start
    /// with the definition's ammo. Normal, important, tool and recovery items take their battle
    /// flag from the definition, and every other type is usable in battle. For a legendary roll,
    /// the definition's engine affix wins over a random one for the type.
    /// </summary>
    public ItemInstance(string id, int num, bool needRandomLegend = false, int enemyLevel = 0, int enemyLegend = 0)
    {
        this.num = num;
        this.id = id;
        if (!DataUtil.TryGetItemData(id, out ItemData item))
        {
            canUseInBattle = true;
            return;
        }
        itemType = item.itemType;
        if (DataUtil.IsTankWeapon(itemType))
        {
            ammoNum = item.ammoNum;
        }

        if (ItemType.HumanNormal == item.itemType || ItemType.HumanImportant == item.itemType || ItemType.HumanTool == item.itemType || ItemType.HumanRecover == item.itemType)
        {
            canUseInBattle = item.canUseInBattle;
        }
        else
        {
            canUseInBattle = true;
        }

        if (needRandomLegend)
        {
            affixId = !string.IsNullOrEmpty(item.engineAffixId)
                ? item.engineAffixId
                : DataUtil.GetRandomAffixId(item.itemType);
            affixStar = DataUtil.GetRandomAffixStar(enemyLevel, enemyLegend);
        }
    }

    internal int GetAmmoCapacity(ItemData data)
    {
        return EquipmentDevourCombat.Ammo(data, this);
    }

    internal void NormalizeAmmo()
    {
        // Fills ammo only when it is unset, the definition exists, the item is a tank weapon and
        // the definition's ammo is 0 or more, so a negative definition value leaves ammo at -1.
        if (ammoNum < 0 && DataUtil.TryGetItemData(id, out var data)
            && DataUtil.IsTankWeapon(data.itemType) && data.ammoNum >= 0)
        {
            ammoNum = GetAmmoCapacity(data);
        }
    }

    internal ItemInstance Copy()
    {
        // The copy keeps the same instanceId.
        return new ItemInstance(this);
    }

    // 决定该物品类型是否需要实例Id
    internal static bool NeedsInstanceId(ItemType type)
    {
        // True for engines, computers, tank weapons, human weapons and every human armor slot
        // type.
        return ItemType.TankEngine == type || ItemType.TankComputer == type || DataUtil.IsTankWeapon(type)
            || ItemType.HumanWeapon == type || ItemType.HumanHelmet == type || ItemType.HumanArmor == type
            || ItemType.HumanCloth == type || ItemType.HumanGlove == type || ItemType.HumanShoe == type
            || ItemType.HumanJewelry == type;
    }

    internal void EnsureInstanceId()
    {
    }

    internal int GetLegendNum()
    {
        // Missing definitions give 0. With legendDropLevel 3 and star 4 this returns 12,
        // GetLegendNumForLevelUp returns 36, and GetLegendCompuseNum returns 9 whatever the star.
        if(false == DataUtil.TryGetItemData(id, out ItemData item))
        {
            return 0;
        }
        return item.legendDropLevel * affixStar;
    }

    internal int GetLegendNumForLevelUp()
    {
        if (false == DataUtil.TryGetItemData(id, out ItemData item))
        {
            return 0;
        }
        return item.legendDropLevel * affixStar * 3;
    }

    internal int GetLegendCompuseNum()
    {
        if (false == DataUtil.TryGetItemData(id, out ItemData item))
        {
            return 0;
        }
        return item.legendDropLevel * 3;
    }

    internal string GetShowNamePlain()
    {
        var ret = StringUtil.GetNameById(id);

        // With an affix, the name becomes affix name, then item name, then star text; the devour
        // suffix always goes last.
        if (!string.IsNullOrEmpty(affixId))
        {
            ret = StringUtil.GetNameById(affixId) + ret + StringUtil.GetAffixStar(affixStar);
        }
        return ret + DevourDisplaySuffix();
    }

    internal string GetShowName()
    {
        // The colour star is 0 without an affix. An affix with a star below 1 is coloured as star
        // 1.
        var star = string.IsNullOrEmpty(affixId) ? 0 : affixStar;
        if (star < 1 && !string.IsNullOrEmpty(affixId))
        {
            star = 1;
        }

        return StringUtil.GetQualityColorText(GetShowNamePlain(), star);
    }

    internal string GetEquipmentRowName()
    {
        // Only this one id takes the custom name below; every other id uses GetShowName.
        if ("lqc_pao815" != id)
        {
            return GetShowName();
        }

        if (string.IsNullOrEmpty(affixId))
        {
            return StringUtil.GetQualityColorText("815炮" + DevourDisplaySuffix(), 0);
        }

        var star = Mathf.Max(1, affixStar);
        return StringUtil.GetQualityColorText(
            StringUtil.GetNameById(affixId) + "815炮" + StringUtil.GetAffixStar(star) + DevourDisplaySuffix(),
            star);
    }

    private string DevourDisplaySuffix()
    {
        // The " +N" suffix appears only when devourLevel is positive and combat or online devour
        // bonuses are active.
        if (devourLevel > 0 && (EquipmentDevourCombat.Active || EquipmentDevourOnline.BonusesActive))
        {
            return " +" + devourLevel;
        }
        return "";
    }

    internal bool IsFangju()
    {
        // Covers armor slots only; human weapons are not included.
        if (ItemType.HumanHelmet == itemType || ItemType.HumanArmor == itemType || ItemType.HumanCloth == itemType
           || ItemType.HumanGlove == itemType || ItemType.HumanShoe == itemType || ItemType.HumanJewelry == itemType)
        {
            return true;
        }
        return false;
    }

    internal bool CanLevelUpLegend()
    {
        // Checks run in order: the global star cap, a fixed limit of 6 for three specific ids, the
        // smith flag, and then the definition-based limit.
        if (affixStar >= MaxEquipmentStar)
        {
            return false;
        }
        if ("te_0050" == id || "te_0051" == id || "te_0052" == id)
        {
            return affixStar < 6;
        }
        if (GameSetting.LEGEND_SMITH_FLAG)
        {
            return true;
        }
        if (false == DataUtil.TryGetItemData(id, out ItemData item))
        {
            return false;
        }
        // Needs a loaded save. With legendDropLevel 5 and gameZhoumu 1, legendNeedNum is 10 and
        // starMax is 1 + 10 / 10 = 2. With level 3 and gameZhoumu 0, integer division gives
        // starMax 1.
        int legendNeedNum = item.legendDropLevel * (1 + SaveManager.GetSavePlayer().gameZhoumu);

        int starMax = 1 + legendNeedNum / MaxEquipmentStar;
        return affixStar < starMax;
    }

    internal int GetEngineDef()
    {
        if (false == DataUtil.TryGetItemData(id, out var item))
        {
            return 0;
        }
        // Defense grows 5% per engine level and is truncated, so def 100 at level 4 gives 120. The
        // three listed ids are then capped at 150, and when devour applies it replaces the result.
        var baseDef = (int)(item.def * (1 + 0.05f * engineLevel));
        if ("te_0050" == id || "te_0051" == id || "te_0052" == id)
        {
            baseDef = Mathf.Min(baseDef, 150);
        }
        if (EquipmentDevourCombat.Active && EquipmentDevourRules.Supported(this))
        {
            return EquipmentDevourRules.DefenseValue(baseDef, EquipmentDevourCombat.Level(this));
        }
        return baseDef;
    }

    internal float GetEngineWeight()
    {
        if (false == DataUtil.TryGetItemData(id, out var item))
        {
            return 0;
        }
        // Weight grows 3% per engine level, and each devour level then takes off 2.5%. For
        // example, weight 10 at level 10 is 13, and devour level 4 brings it to 11.7.
        var baseWeight = item.weight * (1 + 0.03f * engineLevel);
        if (EquipmentDevourCombat.Active && EquipmentDevourRules.Supported(this))
        {
            baseWeight *= 1f - 0.025f * EquipmentDevourCombat.Level(this);
        }
        return baseWeight;
    }
}

public static class ItemInstanceIdNormalizer
{
    /// <summary>
    /// Fixed slot counts that loaded arrays are padded up to: weapon holes and their types,
    /// computer and engine slots, and actor equipment.
    /// </summary>
    private const int HoleSlotCount = 5;
    private const int CeSlotCount = 2;
    private const int EquipedSlotCount = 9;

    public static void Apply(SavePlayer save)
    {
        if (save == null) return;
        // Padding runs first, so the passes below see full-length slot arrays.
        RepairSlotArrays(save);
        NormalizeList(save.items);
        NormalizeList(save.warehouseList);
        if (null != save.actors)
            foreach (var a in save.actors) if (a != null) NormalizeArray(a.equiped);
        if (null != save.tanks)
            foreach (var t in save.tanks)
                if (t != null)
                {
                    NormalizeArray(t.holes);
                    NormalizeArray(t.computer);
                    NormalizeArray(t.engine);
                    NormalizeList(t.items);
                    NormalizeList(t.ammos);
                }
        RepairDuplicateInstanceIds(save);
    }

    /// <summary>
    /// Aliased references are removed before any ids are compared. The scan then visits equipped
    /// actor slots and tank holes, computers and engines before any bag. The first holder of an id
    /// keeps it, and later holders lose instanceId and dropToken but stay in the save.
    /// </summary>
    public static void RepairDuplicateInstanceIds(SavePlayer save)
    {
        if (null == save)
        {
            return;
        }
        RemoveReferenceAliases(save);
        var seen = new HashSet<string>(StringComparer.Ordinal);
        int cleared = 0;
        if (null != save.actors)
            foreach (var a in save.actors) if (null != a) ScanArray(a.equiped, seen, ref cleared);
        if (null != save.tanks)
            foreach (var t in save.tanks) if (null != t)
                {
                    ScanArray(t.holes, seen, ref cleared);
                    ScanArray(t.computer, seen, ref cleared);
                    ScanArray(t.engine, seen, ref cleared);
                }
        ScanList(save.items, seen, ref cleared);
        ScanList(save.warehouseList, seen, ref cleared);
        if (null != save.tanks)
            foreach (var t in save.tanks) if (null != t)
                {
                    ScanList(t.items, seen, ref cleared);
                    ScanList(t.ammos, seen, ref cleared);
                }
        if (cleared > 0)
        {
            UnityEngine.Debug.LogWarning("[装备ID] 存档内发现 " + cleared
                + " 件重复 instanceId：已清空重复件的 ID（不删装备），等待来源核对，不自动增发编号。"
                + " 若频繁出现说明还有入口在用 Copy() 搬运装备。");
        }
    }

    // A legacy whole-save copy can share ITEM OBJECTS between two collections. Clearing the second copy's
    // instanceId then mutates the first copy too. Remove references, not the shared objects.
    private static void RemoveReferenceAliases(SavePlayer save)
    {
        // Compares object references, because ItemInstance does not override Equals or
        // GetHashCode. Only types that need an instance id are checked. A repeated slot becomes
        // null and a repeated bag entry is removed, visiting containers in the same order as the
        // id scan.
        var seen = new HashSet<ItemInstance>();
        bool Duplicate(ItemInstance item)
        {
            return item != null && ItemInstance.NeedsInstanceId(item.itemType) && !seen.Add(item);
        }
        void Slots(ItemInstance[] items)
        {
            if (items == null) return;
            for (int i = 0; i < items.Length; i++)
            {
                if (Duplicate(items[i])) items[i] = null;
            }
        }

        void Bag(List<ItemInstance> items)
        {
            if (items == null) return;
            // After RemoveAt the index stays put, so the element that shifted into that place is
            // checked next.
            for (int i = 0; i < items.Count;)
            {
                if (Duplicate(items[i])) items.RemoveAt(i);
                else i++;
            }
        }

        if (null != save.actors)
            foreach (var actor in save.actors) if (actor != null) Slots(actor.equiped);
        if (null != save.tanks)
            foreach (var tank in save.tanks) if (tank != null)
                {
                    Slots(tank.holes); Slots(tank.computer); Slots(tank.engine);
                }
        Bag(save.items);
        Bag(save.warehouseList);
        if (null != save.tanks)
            foreach (var tank in save.tanks) if (tank != null)
                {
                    Bag(tank.items); Bag(tank.ammos);
                }
    }

    private static void ScanList(List<ItemInstance> list, HashSet<string> seen, ref int cleared)
    {
        if (null == list) return;
        for (int i = 0; i < list.Count; i++) Scan(list[i], seen, ref cleared);
    }

    private static void ScanArray(ItemInstance[] array, HashSet<string> seen, ref int cleared)
    {
        if (null == array) return;
        for (int i = 0; i < array.Length; i++) Scan(array[i], seen, ref cleared);
    }

    private static void Scan(ItemInstance item, HashSet<string> seen, ref int cleared)
    {
        if (null == item) return;
        var id = item.instanceId;
        // Empty ids are skipped, so blank ids never count as duplicates.
        if (string.IsNullOrEmpty(id)) return;
        if (seen.Add(id)) return;
        item.instanceId = "";
        item.dropToken = "";
        cleared++;
    }

    private static void NormalizeList(List<ItemInstance> list)
    {
        if (null == list) return;
        for (int i = 0; i < list.Count; i++) Normalize(list[i]);
    }

    private static void NormalizeArray(ItemInstance[] array)
    {
        if (null == array) return;
        for (int i = 0; i < array.Length; i++) Normalize(array[i]);
    }

    private static void Normalize(ItemInstance item)
    {
        if (null == item) return;
        // Fills unset tank-weapon ammo with its capacity.
        item.NormalizeAmmo();
        item.EnsureInstanceId();
    }

    public static void RepairSlotArrays(SavePlayer save)
    {
        if (save == null) return;
        if (null != save.actors)
            foreach (var a in save.actors)
                if (null != a)
                {
                    a.equiped = PadSlots(a.equiped, EquipedSlotCount, "角色装备槽");
                }

        if (null != save.tanks)
            foreach (var t in save.tanks)
                if (null != t)
                {
                    t.holeTypes = PadHoleTypes(t.holeTypes, HoleSlotCount);
                    t.holes = PadSlots(t.holes, HoleSlotCount, "战车武器孔");
                    t.computer = PadSlots(t.computer, CeSlotCount, "战车电脑槽");
                    t.engine = PadSlots(t.engine, CeSlotCount, "战车引擎槽");
                }
    }

    private static ItemInstance[] PadSlots(ItemInstance[] arr, int want, string what)
    {
        // A null array becomes an empty one of the wanted length. Longer arrays are returned as
        // they are. Shorter arrays keep their items at the same indexes, so length 3 padded to 5
        // leaves indexes 3 and 4 empty.
        if (arr == null) return new ItemInstance[want];
        if (arr.Length >= want) return arr;
        var padded = new ItemInstance[want];
        Array.Copy(arr, padded, arr.Length);
        UnityEngine.Debug.LogWarning(string.Format(
            "[槽位修复] {0} 长度 {1} → {2}：疑似定长数组被截短（服务端剥离），已补齐空槽、不挪动已有装备",
            what, arr.Length, want));
        return padded;
    }

    private static TankWeaponType[] PadHoleTypes(TankWeaponType[] arr, int want)
    {
        // The added entries get the enum's default (zero) value.
        if (arr == null) return new TankWeaponType[want];
        if (arr.Length >= want) return arr;
        var padded = new TankWeaponType[want];
        Array.Copy(arr, padded, arr.Length);
        UnityEngine.Debug.LogWarning(string.Format(
            "[槽位修复] 战车孔位类型 长度 {0} → {1}：多出的槽位按 None 补齐",
            arr.Length, want));
        return padded;
    }
}
