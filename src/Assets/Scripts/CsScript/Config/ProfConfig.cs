/*
 * Per-profession stat template: initial values, growth per level and a skill list. OnLevelUp adds
 * each growth value scaled by a random factor between 0.8 and 1.2, plus 8 to 12 skill points,
 * without changing level. OnLevelUpGetActorPropertyChange copies the current stats, applies one
 * level-up, increments level, normalizes strength again and returns the differences in an
 * ActorProperty, together with the skills DataUtil now reports as not learned.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ProfConfig: MonoBehaviour
{
    public ActorProfession prof;//职业类别
    [Header("初始属性")]
    public int hpMaxInit;
    public float battleLevelInit;
    public float tankLevelInit;
    public float strengthInit;
    public float speedInit;
    public float staminaInit;

    [Header("成长属性")]//每次升级在当前数据之上增加（0.8~1.2）* (grow)

    public int hpMaxGrow;
    public float battleLevelGrow;
    public float tankLevelGrow;
    public float strengthGrow;
    public float speedGrow;
    public float staminaGrow;
    //升级回调
    public ActorProperty OnLevelUpGetActorPropertyChange(ActorStat actorStat)
    {
        ActorProperty ap = new ActorProperty();//属性级变更数据类
        ap.hpMax = actorStat.hpMax;
        ap.battleLevel = actorStat.battleLevel;
        ap.tankLevel = actorStat.tankLevel;
        // Strength is normalized both before the copy and after the level increment, so its delta
        // is the formula step (4.5 for a Soldier) and not random growth.
        ActorStrengthRules.Normalize(actorStat);
        ap.strength = actorStat.strength;
        ap.speed = actorStat.speed;
        ap.stamina = actorStat.stamina;
        ap.skillPoint = actorStat.skillPoint;

        OnLevelUp(actorStat);
        actorStat.level++;
        ActorStrengthRules.Normalize(actorStat);

        ActorProperty change = new ActorProperty();
        change.hpMax = actorStat.hpMax - ap.hpMax;
        // The difference is between truncated values: battleLevel going from 3.9 to 4.7 shows 1,
        // although the float rose by only 0.8.
        change.battleLevel = (int)actorStat.battleLevel - (int)ap.battleLevel;//战斗等级
        change.tankLevel = (int)actorStat.tankLevel - (int)ap.tankLevel;//车体等级
        change.strength = actorStat.strength - ap.strength;
        change.speed = (int)actorStat.speed - (int)ap.speed;
        change.stamina = (int)actorStat.stamina - (int)ap.stamina;//防御力
        change.skillPoint = actorStat.skillPoint - (int)ap.skillPoint;

        List<string> newSkillIds = DataUtil.GetActorNotLearnSkill(actorStat);
        change.newSkillIds = newSkillIds;
        return change;
    }
    //升级时候的增加
    public void OnLevelUp(ActorStat actorStat)
    {
        float min = 0.8f;
        float max = 1.2f;
        //±20% 再乘上基础之后 更有浮动感
        actorStat.hpMax += (int)UnityEngine.Random.Range(this.hpMaxGrow * min, this.hpMaxGrow * max);
        actorStat.battleLevel += UnityEngine.Random.Range(this.battleLevelGrow * min, this.battleLevelGrow * max);
        actorStat.tankLevel += UnityEngine.Random.Range(this.tankLevelGrow * min, this.tankLevelGrow * max);

        actorStat.strength += UnityEngine.Random.Range(this.strengthGrow * min, this.strengthGrow * max);
        actorStat.speed += UnityEngine.Random.Range(this.speedGrow * min, this.speedGrow * max);
        actorStat.stamina += UnityEngine.Random.Range(this.staminaGrow * min, this.staminaGrow * max);

        // Integer Random.Range excludes its upper bound, so this adds 8 to 12 points.
        int skillPointGen = UnityEngine.Random.Range(8, 13);
        actorStat.skillPoint += skillPointGen;
    }


    [Header("技能配置")]
    public List<StringIntConfig> skillToLeartList = new();
}

//保存升级属性的改变数据
public class ActorProperty
{

    public int hpMax;
    public float battleLevel;
    public float tankLevel;//车体等级
    public float strength;//攻击力
    public float speed;//速度
    public float stamina;
    public float skillPoint;//剩余的技能点点数
    public List<string> newSkillIds = new();//新学会的技能
}
