/*
 * Per-character skill state: id, type, level and uses left. Use counts and caps come from the
 * matching SkillConfig in DataUtil.skillConfigDic.
 */
using System;
using UnityEngine;


[System.Serializable]
public class SkillInstance
{
    public string id;
    public SkillType type;
    public int skillLevel;
    public int useTimesLeft;

    public SkillInstance() {

    }

    public SkillInstance(string id) {
        this.id = id;
        skillLevel = 1;;
        SkillConfig skillConfig = DataUtil.skillConfigDic[id];
        type = skillConfig.type;
        InitUseTimes();
    }

    public void InitUseTimes() {
        SkillConfig skillConfig = DataUtil.skillConfigDic[id];
        // Auto skills keep useTimesLeft unchanged; other skills refill to the cap for the current
        // level, so skillLevel must be at least 1.
        if (skillConfig.type == SkillType.Auto) {
            
        } else {
            useTimesLeft = skillConfig.useTimesMax[skillLevel - 1];
        }
    }

    internal void RecoverUseTimes(int v = 1) {
        SkillConfig skillConfig = DataUtil.skillConfigDic[id];
        if (skillConfig.type == SkillType.Auto) {

        } else {
            useTimesLeft += v;
            int useTimesMax = skillConfig.useTimesMax[skillLevel - 1];
            // Clamped to the level's cap: with 2 left, a cap of 3 and v of 5, the result is 3.
            if (useTimesLeft > useTimesMax) {
                useTimesLeft = useTimesMax;
            }
        }
    }

    /// <summary>
    /// Copies the four fields directly, with no config lookup.
    /// </summary>
    public SkillInstance(SkillInstance other) {
        this.id = other.id;
        this.type = other.type;
        this.skillLevel = other.skillLevel;
        this.useTimesLeft = other.useTimesLeft;
    }

    internal SkillInstance Copy() {
        return new SkillInstance(this);
    }
}
