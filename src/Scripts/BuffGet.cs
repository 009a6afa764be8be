/*
 * Three I_BuffGet components each return a one-element list holding a battle buff whose remark
 * string carries numbers read from item or skill config.
 */
using System.Collections.Generic;
using UnityEngine;

//道具单个数值buff
public class BuffGet_ItemOneValue : MonoBehaviour, I_BuffGet
{
    public string itemId;
    public List<BuffInstance> GetBuffInstances(int skillLevel)
    {
        BuffInstance i = new BuffInstance(PrefabUtil.GetBattleBuff(itemId), 1, 1);
        // Always reads level 0, so skillLevel is ignored; an itemId missing from the dictionary
        // throws KeyNotFoundException.
        int value = DataUtil.itemDataDic[itemId].gameObject.GetComponent<I_Number>().GetNumber(0)[0];
        i.remark = value + "";
        return new List<BuffInstance>
        {
          i,
        };
    }
}

//技能单个数值buff
public class BuffGet_SkillOneValue : MonoBehaviour, I_BuffGet
{
    public string skillId;
    public string buffId;
    public List<BuffInstance> GetBuffInstances(int skillLevel)
    {
        // The buff comes from buffId, while the number comes from skillId's config at the given
        // level.
        BuffInstance i = new BuffInstance(PrefabUtil.GetBattleBuff(buffId), 1, 1);
        int value = DataUtil.skillConfigDic[skillId].gameObject.GetComponent<I_Number>().GetNumber(skillLevel)[0];
        i.remark = value + "";
        return new List<BuffInstance>
        {
          i,
        };
    }
}

//技能双个数值buff
public class BuffGet_SkillTwoValue : MonoBehaviour, I_BuffGet
{
    public string skillId;
    public List<BuffInstance> GetBuffInstances(int skillLevel)
    {
        BuffInstance i = new BuffInstance(PrefabUtil.GetBattleBuff(skillId), 1, 1);
        var value = DataUtil.skillConfigDic[skillId].gameObject.GetComponent<I_Number>().GetNumber(skillLevel);
        // Two values such as 10 and 20 become the remark "10-20".
        i.remark = value[0] + "-" + value[1];
        return new List<BuffInstance>
        {
          i,
        };
    }
}
