/*
 * Holds the designer-set definition of one item type on a GameObject, grouped by headers into
 * shared, weapon, armor, tank, device and engine fields. Helpers turn these values, together with
 * a per-copy ItemInstance, into display text, sell and buy prices, attack counts and tank weights.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;
using YooAsset;

public class ItemData : MonoBehaviour
{
    [Header("通用部分 start===================")]
    public string id;
    public ItemType itemType;

    public int stack = 1;

    public int gold;

    public int value;

    [TextArea(3, 5)] public string description;

    [TextArea(3, 5)] public string useText;

    [Header("人类/战车武器 start===================")]
    public AttackRange attackRange;

    public AttackProperty attackProperty;

    public WeaponDistanceType weaponDistanceType;

    public int attackTimes = 1;

    /// <summary>
    /// The default of -1 means "no ammo count". ItemInstance copies this value for tank weapons,
    /// and NormalizeAmmo fills in a capacity only when it is 0 or more.
    /// </summary>
    public int ammoNum = -1;

    public int ammoPrice = 5;

    [Header("人类防具 start===================")]
    public int speed;

    public int defFire;

    public int defIce;

    public int defElectricity;

    public int defSound;

    public int defGas;

    public int defLaser;

    [Header("战车装备 start===================")]
    public float weight;

    public int def;

    [Header("C装置 start===================")]
    public int hit;
    public int miss;

    [Header("可穿戴的职业 start===================")]
    public List<ActorProfession> canEquipProp;

    [Header("一般道具 重要道具 人类工具 专用 start===================")]
    public bool canUseInBattle;

    public int legendDropLevel = 1;
    /// <summary>
    /// The legend level is shown only when this flag is set. ItemInstance multiplies
    /// legendDropLevel into its legend-material counts and star limits.
    /// </summary>
    public bool legendDropFlag;

    public List<StringIntConfig> startBuff;
    public string weaponAffixId;
    public string computerAffixId;

    [Header("引擎改造 start===================")]
    public string upgradeEngineId;
    public int upgradeEngineMax;
    public string engineAffixId;
    [Header("副本特伤（固定伤害）start===================")]
    public string bonusDamageTag;
    public string bonusDamageValues;
    public float damageFixRate = 1f;

    public string GetLegendDropLevelText()
    {
        // Shows the level only for values from 1 to 999; anything else gives the "none" text.
        if(legendDropFlag && legendDropLevel > 0 && legendDropLevel < 1000)
        {
            return legendDropLevel.ToString();
        }

        return "无";
    }

    /// <summary>
    /// 获得精灵对象
    /// </summary>
    /// <returns></returns>
    public Sprite GetSprite()
    {
        // Requires a SpriteRenderer on the same GameObject.
        SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
        return spriteRenderer.sprite;
    }

    public int GetAttackTimes(ItemInstance itemInstance)
    {
        bool doubled;
        return GetAttackTimes(itemInstance, out doubled);
    }

    // 双弹词条：返回本次是否双发
    internal int GetAttackTimes(ItemInstance itemInstance, out bool doubled)
    {
        // The double-shot affix can fire only when the base definition, looked up by the instance
        // id, attacks once. The chance is 0.3 plus 0.05 per affix star, so star 4 gives 0.5 and
        // star 14 or more always doubles. A hit returns attackTimes times 2.
        doubled = false;
        int extra = 1;
        if (itemInstance != null)
        {
            string affix = itemInstance.affixId;
            if (!string.IsNullOrEmpty(affix) && BuffID.affix_shuangdan.Equals(affix) && DataUtil.itemDataDic[itemInstance.id].attackTimes == 1)
            {
                float final = 0.3f + (float)itemInstance.affixStar * 0.05f;
                if (UnityEngine.Random.Range(0f, 1f) < final)
                {
                    extra = 2;
                    doubled = true;
                }
            }
        }
        return attackTimes * extra;
    }

    /// <summary>
    /// Maps a filter tab name to item types. "All" returns every enum value, and any unknown name
    /// returns an empty list.
    /// </summary>
    internal static List<ItemType> GetItemTypeToFilterItem(string str)
    {
        List<ItemType> itemTypes = new List<ItemType>();
        switch (str)
        {
            case "All":
                foreach (ItemType i in Enum.GetValues(typeof(ItemType)))
                {
                    itemTypes.Add(i);
                }
                break;
            case "Item":
                itemTypes.Add(ItemType.HumanNormal);
                itemTypes.Add(ItemType.HumanTool);
                itemTypes.Add(ItemType.HumanImportant);
                break;
            case "Equip":
                itemTypes.Add(ItemType.HumanWeapon);
                itemTypes.Add(ItemType.HumanHelmet);
                itemTypes.Add(ItemType.HumanArmor);
                itemTypes.Add(ItemType.HumanCloth);
                itemTypes.Add(ItemType.HumanGlove);
                itemTypes.Add(ItemType.HumanShoe);
                itemTypes.Add(ItemType.HumanJewelry);
                break;
            case "Recover":
                itemTypes.Add(ItemType.HumanRecover);
                break;
            case "Battle":
                itemTypes.Add(ItemType.HumanBattle);
                break;
        }

        return itemTypes;
    }

    /// <summary>
    /// A null list means no profession can equip the item; an All entry admits every profession.
    /// </summary>
    internal bool IsPropMeet(ActorProfession prof)
    {
        if(null == canEquipProp)
        {
            return false;
        }

        if(canEquipProp.Contains(ActorProfession.All))
        {
            return true;
        }

        return canEquipProp.Contains(prof);
    }

    internal int GetSellGold()
    {
        // The sell price is 40% of gold, truncated: gold 125 gives 50 and gold 99 gives 39.
        return (int)(gold * 0.4f);
    }

    internal float GetEngineWeightMax(string dipanId, ItemInstance itemInstance)
    {
        // Passes the chassis id and this definition's value to TankConfig as the base, together
        // with the copy's affix and star.
        return TankConfig.GetAffixWeight(dipanId, value, itemInstance.affixId, itemInstance.affixStar);
    }

    internal float GetWeight(ItemInstance itemInstance)
    {
        // Engines use their own level-scaled weight. Every other item goes through
        // EquipmentDevourCombat.Weight.
        if (itemType == ItemType.TankEngine)
        {
            return itemInstance.GetEngineWeight();
        }
        return EquipmentDevourCombat.Weight(this, itemInstance);
    }

    internal int GetBuyGold(float consumeRate)
    {
        // Math.Round uses banker's rounding by default, so a scaled price of 42.5 becomes 42 while
        // 43.5 becomes 44.
        return (int)System.Math.Round(DocumentShopRules.BuyPrice(this.id, this.gold) * consumeRate);
    }

    internal string GetComputerAffixName()
    {
        var ret = "无特性";
        if(!string.IsNullOrEmpty(computerAffixId))
        {
            ret = StringUtil.GetNameById(computerAffixId);
        }
        return ret;
    }
}
