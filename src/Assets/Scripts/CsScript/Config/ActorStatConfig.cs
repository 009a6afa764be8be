/*
 * Holds one party member's saved stats (level, exp, hp, growth stats, skills, title, nine
 * equipment slots) and computes effective values from them. The constructor seeds base stats from
 * the profession config reached through the actor config, replays level-up growth once per level
 * above 1, forces strength through ActorStrengthRules, then fills hp. The derived getters sum
 * contributions from equipment slots at index 3 and above, looked up through DataUtil item data.
 * Strength, speed, stamina, battle level and tank level also get the world-boss title bonus.
 * GetStrength rewrites the stored strength every time it is read.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.UI;
using YooAsset;

[Serializable]
public class ActorStat
{
    /// <summary>
    /// Key into the DataUtil actor lookups; the leveled constructor needs it to be present in
    /// actorConfigDic.
    /// </summary>
    public string id;
    /// <summary>
    /// 等级
    /// </summary>
    public int level = 1;


    /// <summary>
    /// 经验值
    /// </summary>
    public int exp;

    /// <summary>
    /// 技能点数
    /// </summary>
    public int skillPoint;


    /// <summary>
    /// Current hp; OnAddHp caps it at GetHpMax, and OnInn treats 0 or less as down and leaves it
    /// there.
    /// </summary>
    public int hp;
    /// <summary>
    /// Base maximum without equipment; GetHpMax adds item hpMaxUp buffs on top of it.
    /// </summary>
    public int hpMax;
    //战斗等级
    public float battleLevel;
    //车体等级
    public float tankLevel;
    /// <summary>
    /// 攻击力
    /// </summary>
    public float strength;
    /// <summary>
    /// 速度
    /// </summary>
    public float speed;
    /// <summary>
    /// 耐力
    /// </summary>
    public float stamina;

    //招式
    public List<SkillInstance> skills = new List<SkillInstance>();

    //装备 头部装备0    身子安装1  武器2 物品栏起始索引3（3 4 5 6 7 8）
    [JsonProperty]
    internal ItemInstance[] equiped = new ItemInstance[9];

    /// <summary>
    /// Title id; when it is non-empty, GetCallName puts the title's name in front of the actor
    /// name.
    /// </summary>
    public string call;//称号
    public string tankId;
    /// <summary>
    /// Json.NET serializes this internal field because of the attribute, even though it is not
    /// public.
    /// </summary>
    [JsonProperty]
    internal int zhongsuan;

    /// <summary>   
    /// 麻痹状态图标
    /// </summary>
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
    public bool paralyzed;
    /// <summary>
    /// Builds an empty stat with only the field defaults (level 1, nine empty slots); no config is
    /// looked up.
    /// </summary>
    public ActorStat() { }

    /// <summary>
    /// Requires actorId in DataUtil.actorConfigDic and its profession name in profConfigDic; a
    /// missing key throws from the dictionary indexer.
    /// </summary>
    public ActorStat(string actorId, int level)
    {
        //用于增加进队角色时就产生属性
        id = actorId;
        this.level = level;
        //从数据库 中获取对应职业的配置
        ActorConfig ac = DataUtil.actorConfigDic[id];
        ProfConfig pc = DataUtil.profConfigDic[ac.prof.ToString()];
        this.hpMax = pc.hpMaxInit;
        this.battleLevel = pc.battleLevelInit;
        this.tankLevel = pc.tankLevelInit;
        this.strength = pc.strengthInit;
        this.speed = pc.speedInit;
        this.stamina = pc.staminaInit;

        // OnLevelUp does not change level, which is already set, so this only adds growth: level 4
        // runs the loop with i = 3, 2, 1, three growth steps.
        if (level > 1)
        {
            for (int i = level - 1; i > 0; i--)
            {
                pc.OnLevelUp(this);
            }
            // Exp starts at the threshold of the previous level, e.g. GetExpMax(3) for a level-4
            // actor, so GetExpNeed counts from there.
            this.exp = DataUtil.GetExpMax(level - 1);
        }

        // Replaces the random strength growth just applied with the fixed profession formula, for
        // the professions Normalize handles.
        ActorStrengthRules.Normalize(this);
        // Runs after Normalize so hp starts at the full maximum; a fresh stat has no equipment, so
        // this is hpMax.
        this.hp = this.GetHpMax();

        //初始化自动的技能 
        List<string> newSkills = DataUtil.GetActorNotLearnSkill(this);
        foreach (string skillId in newSkills)
        {
            skills.Add(new SkillInstance(skillId));
        }

    }

    internal int GetExpNeed()
    {
        // GetExpMax(level) minus current exp; OnAddExp never levels up, so this reaches zero or
        // below once exp passes the threshold.
        return DataUtil.GetExpMax(level) - exp;
    }
    //获得完整的血量上限
    internal int GetHpMax()
    {
        //角色的血量上限+装备的血量上限
        return hpMax + GetEquipHpMaxUp();
    }

    //获取装备增加的血量
    internal int GetEquipHpMaxUp()
    {
        // A null slot array gives 0.
        int hpMaxUp = 0;
        if (equiped == null)
        {
            return hpMaxUp;
        }
        //前面的几个都属于装备栏
        for (int i = 3; i < equiped.Length; i++)
        {
            // Slots 0-2 are skipped, and an item id with no item data adds nothing.
            if (equiped[i] != null && DataUtil.TryGetItemData(equiped[i].id, out ItemData itemData))
            {
                if (itemData != null && itemData.startBuff != null && itemData.startBuff.Count > 0)
                {
                    for (int j = 0; j < itemData.startBuff.Count; j++)
                    {
                        StringIntConfig sic = itemData.startBuff[j];
                        // Each startBuff entry with the id BuffID.hpMaxUp adds its num, so two
                        // items with +20 each give 40.
                        if (sic != null && BuffID.hpMaxUp.Equals(sic.id))
                        {
                            hpMaxUp += sic.num;
                        }
                    }
                }
            }
        }
        return hpMaxUp;
    }

    internal string GetActorName()
    {
        return ActorNameLookup.Of(id);
    }

    //返回血量加满
    //加血处理
    internal bool OnAddHp(int value)
    {
        // Returns true only when this heal reaches or passes the maximum, and hp is clamped there:
        // hp 80, max 100, value 30 gives 110, clamped to 100, true. Negative values are applied
        // unchanged.
        bool res = false;//是否是满血
        hp += value;
        int hpmax = GetHpMax();
        if (hp >= hpmax)
        {
            hp = hpmax;
            res = true;
        }
        return res;
    }
    //是否是满血
    internal bool IsFullHp()
    {
        // Exact equality, so hp above the maximum (for example after an hpMaxUp item is removed)
        // reports false.
        return hp == GetHpMax();
    }
    //是否是角色分类中的人类
    internal bool IsHumanTeamer()
    {
        // Unknown ids and null configs count as non-human; of the races, only ActorRace.People
        // returns true.
        if (!DataUtil.TryGetActorConfig(id, out ActorConfig actorConfig) || actorConfig == null)
        {
            return false;
        }
        else 
            return actorConfig.race switch
            {
                ActorRace.People => true,
                _ => false
            };
    }

    internal int GetDef()
    {
        // -1 matches no slot, so all slots from 3 on are counted.
        return this.GetDefExcludingSlot(-1);
    }

    /// <summary>
    /// Sums EquipmentDevourCombat.Defense for each resolved item in slots 3 and above, except the
    /// given slot, then adds GetStamina, which already includes the title bonus.
    /// </summary>
    internal int GetDefExcludingSlot(int inactiveSlot)
    {
        int defense = 0;//角色防御  医生不会穿装备（0为头部装备，1为身体装备，2为武器）
        for (int j = 3; j < equiped.Length; j++)
        {
            if (j != inactiveSlot
                && equiped[j] != null
                && DataUtil.TryGetItemData(equiped[j].id, out ItemData itemData))
            {
                //角色装备防御力
                defense += EquipmentDevourCombat.Defense(itemData, equiped[j]);
            }
        }
        //角色防御增加
        defense += GetStamina();

        return defense;
    }

    //抗性 获得的伤害值的多个方面的抗性
    internal int GetRes(AttackProperty ap)
    {
        int res = 0;
        for (int i = 3; i < equiped.Length; i++)
        {
            if (equiped[i] != null
                && DataUtil.TryGetItemData(equiped[i].id, out ItemData itemData))
            {
                // Adds the item's defense field for the matching element; an attack property with
                // no case here adds nothing.
                switch (ap)
                {
                    case AttackProperty.Fire:
                        res += itemData.defFire;
                        break;
                    case AttackProperty.Ice:
                        res += itemData.defIce;
                        break;
                    case AttackProperty.Electricity:
                        res += itemData.defElectricity;
                        break;
                    case AttackProperty.Sound:
                        res += itemData.defSound;
                        break;
                    case AttackProperty.Gas:
                        res += itemData.defGas;
                        break;
                    case AttackProperty.Laser:
                        res += itemData.defLaser;
                        break;
                }
            }
        }
        return res;
    }

    internal int GetStrength()
    {
        // Normalize recomputes stored strength from level and profession before it is read, so any
        // other change to strength is overwritten for the handled professions; the cast drops
        // fractions, e.g. a level-2 Soldier's 14.5 becomes 14 before the title bonus.
        ActorStrengthRules.Normalize(this);
        return (int)strength + TorsaVia.WorldBoss.WorldBossActivityRewards.TitleBonus(this);
    }

    internal int GetSpeed()
    {
        return this.GetSpeedExcludingSlot(-1);
    }

    internal int GetSpeedExcludingSlot(int inactiveSlot)
    {
        // This local shadows the field; the field is read below as this.speed.
        int speed = 0;//角色提供的速度加成 医生不会穿速度加成的装备
        //获得装备提供的速度 以及权限
        for (int j = 3; j < equiped.Length; j++)
        {
            if (j != inactiveSlot
                && equiped[j] != null
                && DataUtil.TryGetItemData(equiped[j].id, out ItemData itemData))
            {
                //遍历所有装备的速度
                speed += itemData.speed;
            }
        }
        //增加位移速度
        speed += (int)this.speed + TorsaVia.WorldBoss.WorldBossActivityRewards.TitleBonus(this);
        return speed;
    }
    internal int GetStamina()
    {
        // Truncated stamina plus the title bonus; GetDef adds this to equipment defense.
        return (int)stamina + TorsaVia.WorldBoss.WorldBossActivityRewards.TitleBonus(this);
    }

    //index 3-8
    internal int GetAtkByIndex(int index)
    {
        // An out-of-range index, an empty slot or an id with no item data falls back to bare
        // strength; indexes 0-2 are accepted here as well.
        if (index < 0
            || index >= equiped.Length
            || equiped[index] == null)
        {
            return this.GetStrength();
        }
        else if (DataUtil.TryGetItemData(equiped[index].id, out ItemData itemData))
        {
            return GetAtkByItem(itemData, equiped[index]);
        }
        else
        {
            return this.GetStrength();
        }
    }
    internal int GetAtkByItem(ItemData itemData, ItemInstance itemInstance)
    {
        int atk1 = GetStrength();//角色攻击力
        int atk2 = EquipmentDevourCombat.Attack(itemData, itemInstance);//武器攻击力
        // Total attack is strength plus weapon attack plus the extra term DataUtil.soldier_0001
        // computes from the weapon attack and this stat.
        int atk3 = DataUtil.soldier_0001(atk2, this);//额外加成攻击力


        int atk = atk1 + atk2 + atk3;
        return atk;
    }
    /// <summary>
    /// When the max level is enabled and reached, incoming exp is dropped and stored exp is only
    /// trimmed down to MaxLevelExpCap; otherwise exp is added with no level-up check.
    /// </summary>
    internal void OnAddExp(int exp)
    {
        //设置可以升级的最大等级
        if (RuntimeTuning.MaxLevelEnabled && this.level >= RuntimeTuning.MaxLevel)
        {
            int expCap = RuntimeTuning.MaxLevelExpCap;
            if (this.exp > expCap)
            {
                this.exp = expCap;
            }
        }
        else
        {
            this.exp += exp;
        }
    }

    //战斗等级获取方式  战斗等级基础 + 词缀星级 + 称号加成
    internal int GetBattleLevel()
    {
        // Truncated base, plus the summed stars of the affix_kuangzhan affix on equipment, plus
        // the title bonus.
        int affixLevel = this.GetFangjuAffixNum(BuffID.affix_kuangzhan);
        return (int)battleLevel + affixLevel + TorsaVia.WorldBoss.WorldBossActivityRewards.TitleBonus(this);
    }

    //车体等级
    internal int GetTankLevel()
    {
        // The same shape as GetBattleLevel, using the affix_kuangbiao affix.
        int affixLevel = this.GetFangjuAffixNum(BuffID.affix_kuangbiao);
        return (int)tankLevel + affixLevel + TorsaVia.WorldBoss.WorldBossActivityRewards.TitleBonus(this);
    }

    //获取装备词缀的星级总和
    internal int GetFangjuAffixNum(string affixId)
    {
        int count = 0;

        //遍历装备
        for (int i = 3; i < equiped.Length; i++)
        {
            // Items with no affix are skipped; every item carrying the requested affix adds its
            // affixStar, so stars 2 and 3 give 5.
            if (equiped[i] != null
                && !string.IsNullOrEmpty(equiped[i].affixId)
                && affixId.Equals(equiped[i].affixId))
            {
                //词缀id相同则累加其星级
                count += equiped[i].affixStar;
            }
        }
        return count;
    }

    //角色是否有这个技能
    internal bool HasSkill(string skillId)
    {
        // Linear scan; true at the first skill whose id matches.
        foreach (SkillInstance skillInstance in this.skills)
        {
            if (skillInstance.id.Equals(skillId))
            {
                return true;
            }
        }
        return false;
    }

    //回血 解除麻痹
    //初始化技能次数
    internal void OnInn(bool skillRecoverLimit = false)
    {
        // A downed actor is not revived, and its paralysis and skill use counts are left as they
        // are.
        if (this.hp <= 0){//如果没有血则退出
            return;
        }
        this.hp = this.GetHpMax();
        paralyzed = false;//人物那里状态第一个正常
         
        foreach (SkillInstance skillInstance in this.skills)
        {
            // The flag chooses RecoverUseTimes instead of InitUseTimes for every skill.
            if (skillRecoverLimit)
            {
                skillInstance.RecoverUseTimes();
            }
            else
            {
                skillInstance.InitUseTimes();
            }
        }
    }

    internal string GetCallName()
    { 
        // The title name goes directly in front of the actor name, with no separator.
        if(!string.IsNullOrEmpty(call)){
            return StringUtil.GetNameById(call) + ActorNameLookup.Of(id);
        }
        else{
            return ActorNameLookup.Of(id);
        }
    }


    internal SkillInstance GetSkillInstance(string id)
    {
        // Returns the first skill with a matching id, or null when there is none.
        foreach (SkillInstance skill in this.skills)
        {
            if (skill.id.Equals(id))
            {
                return skill;
            }
        }
        return null;
    }

}
