/*
 * Per-skill settings: the skill type decides where the skill may be used, and the display name
 * comes from the id, with a level suffix for skills that level up.
 */
using UnityEngine;

public class SkillConfig : MonoBehaviour
{
    public string id;
    public SkillType type;
    public bool canLevelUp = true;
    /// <summary>
    /// Indexed by level minus one, as SkillInstance reads it, so five entries cover levels 1 to 5.
    /// </summary>
    public int[] useTimesMax = new int[5];
    public int[] levelupExp = new int[4];
    public BattleCommandSecondMenuType secondMenuType;
    public AttackRange originRange;         //技能固有范围

    public SkillUseLimit GetSkillUseLimit() {
        switch (type) {
            case SkillType.Move:
                return SkillUseLimit.Move;
            case SkillType.Tank:
                return SkillUseLimit.Battle;
            case SkillType.Repair:
                return SkillUseLimit.Any;
            case SkillType.Human:
                return SkillUseLimit.Battle;
            case SkillType.Auto:
                return SkillUseLimit.None;
            case SkillType.Recover:
                return SkillUseLimit.Any;
        }
        // Any type not handled above falls back to None.
        return SkillUseLimit.None;
    }

    internal string GetSkillName(int level) {
        // For a skill that can level up, level 3 looks up the name under id + "L3"; level 1 or a
        // skill that cannot level up uses the bare id.
        if(canLevelUp && level > 1) {
            return StringUtil.GetNameById(id + "L" + level); ;
        } else {
            return StringUtil.GetNameById(id);
        }
    }
}
