/*
 * Static hooks that the battle code calls at fixed points while it works out damage, stats and
 * turn effects. Most methods take a value (damage, defence, attack, max HP or action count) and
 * one or two battlers. They look up a buff with GetBuffNum or count equipped affixes with
 * GetComputerAffixNumById, then return the value scaled or unchanged. Several return an additive
 * rate, 0 when the buff is absent, for the caller to combine. The turn-effect methods chain
 * message, damage and trigger or wait steps, and reach onfinish on every branch, so the battle
 * flow can continue. Some hooks consume or add buffs as a side effect, so how many times they are
 * called per hit, and in what order, changes the outcome.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using System.Linq;
using System;

/// <summary>
/// Holds no fields; every member is internal static and works only on the battlers, commands and
/// global battle singletons passed in or reached through.
/// </summary>
public class BuffUtil
{
    /// <summary>affix_poying：攻方最终伤害系数；未启用时为恒等。</summary>
    internal static int affix_poying(int damage, Battler atker, Battler defer)
    {
        // Non-positive damage, a missing attacker or the disabled tuning switch all return the
        // input untouched, so the hook is an identity when it is off.
        if (damage <= 0 || atker == null || !BattleTuning.PoyingEnabled)
        {
            return damage;
        }

        BuffInstance bi = atker.GetBuffNum(BuffID.affix_poying);
        if (bi == null)
        {
            return damage;
        }

        // Stars are clamped to 0..10, so intensity above 10 no longer raises the multiplier.
        int stars = Mathf.Clamp(bi.intensity, 0, 10);
        // With, say, a base of 1.0, a coefficient of 0.05 and 4 stars, mul is 1.2 and 100 damage
        // becomes 120.
        double mul = BattleTuning.PoyingBaseMul * (1.0 + BattleTuning.PoyingStarCoef * stars);
        // The product is a double; capping it at int.MaxValue before the cast keeps very large
        // multipliers inside the int range.
        return (int)Math.Min(int.MaxValue, damage * mul);
    }

    /// <summary>affix_poying：攻方暴击率加成；未启用时无加成。</summary>
    internal static float poyingBaoji(Battler actor)
    {
        if (!BattleTuning.PoyingEnabled || actor == null)
        {
            return 0f;
        }

        // Only the presence of the buff matters here; unlike the damage hook, its intensity does
        // not scale the crit bonus.
        return actor.GetBuffNum(BuffID.affix_poying) != null ? BattleTuning.PoyingCritAdd : 0f;
    }

    // 猎人之机
    internal static void hunter_0002(BattleCommand battleCommand)
    {
        if (battleCommand == null)
        {
            return;
        }

        if (battleCommand.skillInstance == null)
        {
            return;
        }
        // Only a command whose skill id matches exactly grants juji; any other skill leaves the
        // user unchanged.
        if ("hunter_0002".Equals(battleCommand.skillInstance.id))
        {
            // Reads the first number from the skill config's I_Number component at the current
            // skill level. For example, a value of 20 is stored as the string "20" in the juji
            // buff's remark, which juji() later reads back and divides by 100 to give 0.2.
            int x = DataUtil.skillConfigDic[battleCommand.skillInstance.id].gameObject.GetComponent<I_Number>().GetNumber(battleCommand.skillInstance.skillLevel)[0];
            battleCommand.user.AddBuff(BuffID.juji, 1).remark = x + "";
        }
    }

    // 冰冻
    internal static void bingdong(Battler battler, UnityAction onfinish)
    {
        // Burn and bleed follow the same chain: message, then damage with a null attacker, then
        // OnTirggerBuff, then onfinish. Each step runs inside the previous step's callback, so
        // onfinish fires only after the whole chain is done.
        BuffInstance bi = battler.GetBuffNum(BuffID.bingdong);
        if (bi != null)
        {
            // Damage per tick equals the buff's intensity and is captured before the asynchronous
            // chain starts.
            int damage = bi.intensity;
            BattleMsgPanel.GetInstance().Open(string.Format("{0}被冷气包围", battler.GetBattlerName()), BattleManager.GetClearFlag(), () =>
            {
                BattleManager.GetInstance().ApplyDamageCommon(new DamageInput(damage, null, battler, DamageType.Ice), () =>
                {
                    battler.OnTirggerBuff(bi, () =>
                    {
                        onfinish();
                    });

                }, false);

            }, false);
        }
        else
        {
            // Without the buff the turn continues at once, with no message or delay.
            onfinish();
        }
    }

    // 燃烧
    internal static void ranshao(Battler battler, UnityAction onfinish)
    {
        BuffInstance bi = battler.GetBuffNum(BuffID.ranshao);
        if (bi != null)
        {
            // Same flow as bingdong, but the damage is tagged Fire, so fire-specific handling in
            // ApplyDamageCommon can apply.
            int damage = bi.intensity;
            BattleMsgPanel.GetInstance().Open(string.Format("{0}被火焰包围", battler.GetBattlerName()), BattleManager.GetClearFlag(), () =>
            {
                BattleManager.GetInstance().ApplyDamageCommon(new DamageInput(damage, null, battler, DamageType.Fire), () =>
                {
                    battler.OnTirggerBuff(bi, () =>
                    {
                        onfinish();
                    });

                }, false);

            }, false);
        }
        else
        {
            onfinish();
        }
    }

    // 流血
    internal static void liuxue(Battler battler, System.Action onfinish)
    {
        BuffInstance bi = battler.GetBuffNum(BuffID.liuxue);
        if (bi != null)
        {
            // Bleed ignores intensity and always deals 5% of max HP, truncated; for example, HpMax
            // 150 gives 7.
            int damage = (int)(battler.GetHpMax() * 0.05f);
            // Small battlers would truncate to 0 (HpMax 10 gives 0.5, then 0), so damage is
            // floored at 1 to keep the tick visible.
            damage = Math.Max(1, damage);
            BattleMsgPanel.GetInstance().Open(string.Format("{0}血流不止", battler.GetBattlerName()), BattleManager.GetClearFlag(), () =>
            {
                BattleManager.GetInstance().ApplyDamageCommon(new DamageInput(damage, null, battler, DamageType.Normal), () =>
                {
                    battler.OnTirggerBuff(bi, () =>
                    {
                        onfinish();
                    });

                }, false);

            }, false);
        }
        else
        {
            onfinish();
        }
    }

    // 中酸
    internal static void zhongsuan(Battler battler, UnityAction onfinish)
    {
        // Acid uses the zhongsuan stat field rather than a buff, and only battlers on actor rules
        // are affected; everyone else continues immediately.
        if (battler.UsesActorBattleRules)
        {
            // With a tank, the acid percentage is taken against the tank's max SP; without one,
            // the actor's max HP is used.
            if (battler.tankStat != null)
            {
                if (battler.tankStat.zhongsuan > 0)
                {
                    // Math.Round uses banker's rounding by default, so SpMax 500 with zhongsuan 3
                    // gives 15, but a raw result of 2.5 rounds to 2.
                    int damage = (int)Math.Round(battler.tankStat.GetSpMax() * battler.tankStat.zhongsuan / 100f);
                    damage = Math.Max(1, damage);
                    BattleMsgPanel.GetInstance().Open(string.Format("{0}被酸腐蚀", battler.GetBattlerName()), BattleManager.GetClearFlag(), () =>
                    {
                        BattleManager.GetInstance().ApplyDamageCommon(new DamageInput(damage, null, battler, DamageType.Normal), () =>
                        {
                            // Unlike the buff ticks, no OnTirggerBuff step follows the damage; a
                            // fixed 0.5 s wait runs before onfinish instead.
                            BattleManager.GetInstance().WaitCommon(0.5f, () =>
                            {
                                onfinish();
                            });

                        }, false);

                    }, false);
                }
                else
                {
                    onfinish();
                }
            }
            else
            {
                if (battler.actorStat.zhongsuan > 0)
                {
                    int damage = (int)Math.Round(battler.actorStat.GetHpMax() * battler.actorStat.zhongsuan / 100f);
                    damage = Math.Max(1, damage);
                    BattleMsgPanel.GetInstance().Open(string.Format("{0}被酸腐蚀", battler.GetBattlerName()), BattleManager.GetClearFlag(), () =>
                    {
                        BattleManager.GetInstance().ApplyDamageCommon(new DamageInput(damage, null, battler, DamageType.Normal), () =>
                        {
                            BattleManager.GetInstance().WaitCommon(0.5f, () =>
                            {
                                onfinish();
                            });

                        }, false);

                    }, false);
                }
                else
                {
                    onfinish();
                }
            }
        }
        else
        {
            onfinish();
        }
    }

    // 生存本能
    internal static float shengcunbenneng(Battler battler)
    {
        if (battler.GetBuffNum(BuffID.shengcunbenneng) != null)
        {
            // The rate is stored in the buff's remark as a whole percent, so a remark of 30 yields
            // 0.3.
            return battler.GetBuffRemarkValue(BuffID.shengcunbenneng) / 100f;
        }
        return 0;
    }

    // juji
    internal static float juji(Battler battler)
    {
        if (battler.GetBuffNum(BuffID.juji) != null)
        {
            // The remark is written by hunter_0002 from the skill's configured number; the percent
            // is converted to a fraction here.
            return battler.GetBuffRemarkValue(BuffID.juji) / 100f;
        }
        return 0;
    }

    // affix_dongxi（+1.5%/层）
    internal static float affix_dongxi(Battler battler)
    {
        BuffInstance bi = battler.GetBuffNum(BuffID.affix_dongxi);
        // 1.5% per stack; for example, intensity 4 gives 0.06.
        return bi != null ? bi.intensity * 1.5f / 100f : 0;
    }
    // affix_huixin（+3%/件）
    internal static float affix_huixin(Battler battler)
    {
        int count = battler.GetComputerAffixNumById(BuffID.affix_huixin);
        // count * 3 is integer math before the float division, so 2 equipped pieces give 0.06.
        return count > 0 ? count * 3 / 100f : 0;
    }
    // affix_jinzhun（+5%/件）
    internal static float affix_jinzhun(Battler battler)
    {
        int count = battler.GetComputerAffixNumById(BuffID.affix_jinzhun);
        // 5% per equipped piece; 3 pieces give 0.15.
        return count > 0 ? count * 5 / 100f : 0;
    }
    // affix_wanmei（+3%/层）
    internal static float affix_wanmei(Battler battler)
    {
        BuffInstance bi = battler.GetBuffNum(BuffID.affix_wanmei);
        // 3% per stack; intensity 5 gives 0.15.
        return bi != null ? bi.intensity * 3 / 100f : 0;
    }
    // affix_xiangong：攻方加成后移除；守方身上的同名 buff 也移除
    internal static int affix_xiangong(int damage, Battler atker, Battler defer)
    {
        if (damage > 0)
        {
            if (atker != null)
            {
                BuffInstance bi = atker.GetBuffNum(BuffID.affix_xiangong);
                if (bi != null)
                {
                    // Intensity is a whole percent; intensity 50 turns 101 damage into 151 after
                    // truncation.
                    float rate = bi.intensity / 100f;
                    damage = (int)(damage * (1 + rate));
                    // The attacker's bonus is single-use; removing it here means only the first
                    // qualifying hit is boosted.
                    atker.RemoveBuff(BuffID.affix_xiangong);
                }
            }
            // The defender's copy is removed whenever damage is positive, whether or not the
            // attacker had the buff.
            if (defer.GetBuffNum(BuffID.affix_xiangong) != null)
            {
                defer.RemoveBuff(BuffID.affix_xiangong);
            }
        }
        return damage;
    }

    // affix_poshi
    internal static int affix_poshi(int damage, Battler atker, Battler defer)
    {
        if (damage <= 0)
        {
            return damage;
        }
        BuffInstance bi = atker?.GetBuffNum(BuffID.affix_poshi);
        if (bi == null)
        {
            return damage;
        }
        // GetBattleHp returns current HP and reports max HP through the out parameter; a
        // non-positive max skips the bonus rather than dividing by zero.
        int hp = defer.GetBattleHp(out int hpmax);
        if (hpmax <= 0)
        {
            return damage;
        }
        // Above half HP each star adds 15%, otherwise 10%. The long multiply avoids overflow, and
        // exactly half HP takes the 10% branch.
        int perStar = (hp * 2L > hpmax) ? 15 : 10;
        // Example: target at 60/100 with 2 stars gives 100 + 30 = 130%, so 200 damage becomes 260;
        // integer division truncates.
        return (int)Math.Min(int.MaxValue, damage * (100L + (long)perStar * bi.intensity) / 100);
    }

    // affix_xinyan
    internal static int affix_xinyan(int damage, Battler atker, Battler defer)
    {
        if (damage <= 0)
        {
            return damage;
        }
        BuffInstance bi = atker?.GetBuffNum(BuffID.affix_xinyan);
        if (bi == null)
        {
            return damage;
        }
        int hp = defer.GetBattleHp(out int hpmax);
        // A full-HP target gains nothing, and a non-positive max would make the division below
        // invalid.
        if (hpmax <= 0 || hp >= hpmax)
        {
            return damage;
        }
        // Counts whole tenths of missing HP, from 0 to 10; negative HP is treated as 0, so a dead
        // target counts as 10.
        long missingPct = (hpmax - Math.Max(0, hp)) * 10L / hpmax;
        // Each tenth adds 2.5% per stack. Target at 35/100 with 2 stacks gives 6 tenths, so 1000 +
        // 6*25*2 = 1300, i.e. ×1.3.
        return (int)Math.Min(int.MaxValue, damage * (1000 + missingPct * 25L * bi.intensity) / 1000);
    }

    // 伤害类型
    internal static DamageType GetDamageType(ItemData itemData, ItemInstance itemInstance, Battler atker)
    {
        // The damage type comes from the item data's attackProperty, mapped through DataUtil.
        return DataUtil.GetDamageType(itemData.attackProperty);
    }

    // affix_relie
    internal static int affix_relie(int damage, Battler atker, DamageType damageType, DamageType damageTypeOrigin)
    {
        if (damage > 0)
        {
            if (atker != null)
            {
                if (damageType == DamageType.Fire)
                {
                    if (atker.GetBuffNum(BuffID.affix_relie) != null)
                    {
                        // The ×1.5 applies only when both the current and the original type are
                        // Fire, so damage converted into Fire from another type is not boosted;
                        // 101 becomes 151.
                        if (damageTypeOrigin == damageType)
                        {
                            damage = (int)(damage * 1.5f);
                        }
                    }
                }
            }
        }
        return damage;
    }
    // affix_linlie
    internal static int affix_linlie(int damage, Battler atker, DamageType damageType, DamageType damageTypeOrigin)
    {
        if (damage > 0)
        {
            if (atker != null)
            {
                // Same rule as affix_relie for Ice: both the current and the original type must be
                // Ice.
                if (damageType == DamageType.Ice)
                {
                    if (atker.GetBuffNum(BuffID.affix_linlie) != null)
                    {
                        if (damageTypeOrigin == damageType)
                        {
                            damage = (int)(damage * 1.5f);
                        }
                    }
                }
            }
        }
        return damage;
    }
    // affix_jilie
    internal static int affix_jilie(int damage, Battler atker, DamageType damageType, DamageType damageTypeOrigin)
    {
        if (damage > 0)
        {
            if (atker != null)
            {
                // Same rule for Laser damage.
                if (damageType == DamageType.Laser)
                {
                    if (atker.GetBuffNum(BuffID.affix_jilie) != null)
                    {
                        if (damageTypeOrigin == damageType)
                        {
                            damage = (int)(damage * 1.5f);
                        }
                    }
                }
            }
        }
        return damage;
    }
    // affix_duwang
    internal static int affix_duwang(int damage, Battler atker, DamageType damageType, DamageType damageTypeOrigin)
    {
        if (damage > 0)
        {
            if (atker != null)
            {
                // Same rule for Gas damage.
                if (damageType == DamageType.Gas)
                {
                    if (atker.GetBuffNum(BuffID.affix_duwang) != null)
                    {
                        if (damageTypeOrigin == damageType)
                        {
                            damage = (int)(damage * 1.5f);
                        }
                    }
                }
            }
        }
        return damage;
    }
    // 霹雳
    internal static int affix_pili(int damage, Battler atker, DamageType damageType, DamageType damageTypeOrigin)
    {
        if (damage > 0)
        {
            if (atker != null)
            {
                // Same rule for Electricity damage.
                if (damageType == DamageType.Electricity)
                {
                    if (atker.GetBuffNum(BuffID.affix_pili) != null)
                    {
                        if (damageTypeOrigin == damageType)
                        {
                            damage = (int)(damage * 1.5f);
                        }
                    }
                }
            }
        }
        return damage;
    }
    // affix_zhener
    internal static int affix_zhener(int damage, Battler atker, DamageType damageType, DamageType damageTypeOrigin)
    {
        if (damage > 0)
        {
            if (atker != null)
            {
                // Same rule for Sound damage.
                if (damageType == DamageType.Sound)
                {
                    if (atker.GetBuffNum(BuffID.affix_zhener) != null)
                    {
                        if (damageTypeOrigin == damageType)
                        {
                            damage = (int)(damage * 1.5f);
                        }
                    }
                }
            }
        }
        return damage;
    }

    // 抗性
    internal static int damageResist(int damage, Battler atker, Battler defer)
    {
        if (damage > 0)
        {
            // The reduction scales with the buff's turnLeft, not its intensity: 10% per remaining
            // turn, so 3 turns turn 100 damage into 70.
            BuffInstance bi = defer.GetBuffNum(BuffID.damageResist);
            if (bi != null)
            {
                // Defenders on actor rules are protected only when they have no tank; battlers not
                // on actor rules are always protected.
                if (defer.UsesActorBattleRules)
                {
                    if (defer.tankStat == null)
                    {
                        damage = (int)((float)damage * (1 - 0.1f * bi.turnLeft));
                    }
                }
                else
                {
                    damage = (int)((float)damage * (1 - 0.1f * bi.turnLeft));
                }
            }
        }
        return damage;
    }

    // affix_shuangdan
    internal static float affix_shuangdan(Battler battler)
    {
        if (battler.GetBuffNum(BuffID.affix_shuangdan) != null)
        {
            // A flat negative modifier of 25% for the caller to add to its rate total while the
            // buff is present.
            return -0.25f;
        }
        return 0;
    }

    // 疗伤：本大回合有击杀时回血
    internal static void affix_yiliao(Battler checkone)
    {
        BuffInstance bi = checkone.GetBuffNum(BuffID.affix_yiliao);
        if (bi != null)
        {
            // Healing needs at least one kill this big turn, and only battlers on actor rules are
            // healed.
            if (checkone.killNumThisBigTurn > 0)
            {
                if (checkone.UsesActorBattleRules)
                {
                    // Intensity is a percent of max HP; HpMax 300 at intensity 5 heals 15, floored
                    // at 1 for tiny pools.
                    int addHp = (int)(checkone.actorStat.GetHpMax() * bi.intensity * 0.01f);
                    if (addHp <= 0)
                    {
                        addHp = 1;
                    }
                    int oldHp = checkone.actorStat.hp;
                    checkone.actorStat.OnAddHp(addHp);
                    // OnAddHp can leave HP unchanged, for example at full health, so the combat
                    // text appears only on a real gain.
                    if (checkone.actorStat.hp > oldHp)
                    {
                        BattleCombatText.Trigger(checkone, BuffID.affix_yiliao);
                    }
                    // The broadcast is sent even when the real gain is 0, carrying the new HP and
                    // the actual difference.
                    TeamBattleClient.BroadcastHeal(checkone, checkone.actorStat.hp, checkone.actorStat.hp - oldHp, BuffID.affix_yiliao);
                    BattleMenuPanel.GetInstance().RefreshBottom();
                }
            }
        }
    }

    // qianshuimujing：本大回合未造成伤害时回血
    internal static void qianshuimujing(Battler checkone)
    {
        if (checkone.GetBuffNum(BuffID.qianshuimujing) != null)
        {
            // Heals only when the battler dealt no damage this big turn.
            if (checkone.causeDamageThisBigTurn == 0)
            {
                if (checkone.UsesActorBattleRules)
                {
                    // A fixed 10% of max HP, independent of intensity, floored at 1.
                    int addHp = (int)(checkone.actorStat.GetHpMax() * 0.1f);
                    if (addHp <= 0)
                    {
                        addHp = 1;
                    }
                    int oldHp = checkone.actorStat.hp;
                    checkone.actorStat.OnAddHp(addHp);
                    // No combat text here, and the broadcast carries no buff id, unlike the yiliao
                    // heals.
                    TeamBattleClient.BroadcastHeal(checkone, checkone.actorStat.hp, checkone.actorStat.hp - oldHp);
                    BattleMenuPanel.GetInstance().RefreshBottom();
                }
            }
        }
    }

    // 疗伤second
    internal static void affix_yiliao2(Battler checkone)
    {
        // Same heal as affix_yiliao, but without the kill requirement.
        BuffInstance bi = checkone.GetBuffNum(BuffID.affix_yiliao);
        if (bi != null)
        {
            if (checkone.UsesActorBattleRules)
            {
                // 无条件回血
                int addHp = (int)(checkone.actorStat.GetHpMax() * bi.intensity * 0.01f);
                if (addHp <= 0)
                {
                    addHp = 1;
                }
                int oldHp = checkone.actorStat.hp;
                checkone.actorStat.OnAddHp(addHp);
                if (checkone.actorStat.hp > oldHp)
                {
                    BattleCombatText.Trigger(checkone, BuffID.affix_yiliao);
                }
                TeamBattleClient.BroadcastHeal(checkone, checkone.actorStat.hp, checkone.actorStat.hp - oldHp, BuffID.affix_yiliao);
                BattleMenuPanel.GetInstance().RefreshBottom();
            }
        }
    }

    // affix_wangqie
    internal static int affix_wangqie(int def, Battler atker, Battler defer)
    {
        if (def > 0)
        {
            if (atker != null)
            {
                BuffInstance bi = atker.GetBuffNum(BuffID.affix_wangqie);
                if (bi != null)
                {
                    // The chance grows 5% per stack from 30%; intensity 4 gives 0.5, and at 14
                    // stacks the rate reaches 1.
                    float rate = 0.3f + 0.05f * bi.intensity;
                    if (UnityEngine.Random.Range(0, 1.0f) < rate)
                    {
                        // On success the target's defence for this hit is cut to 40%, so 100
                        // defence becomes 40.
                        def = (int)(def * 0.4f);
                        BattleCombatText.Trigger(atker, BuffID.affix_wangqie);
                    }
                }
            }
        }
        return def;
    }

    // 电脑枪械词条攻击侧 proc，由配置表驱动
    internal static int affixProc(int damage, Battler atker, Battler defer, DamageInput di)
    {
        if (damage <= 0 || atker == null)
        {
            return damage;
        }
        // Each proc config is checked in list order against the running damage, so earlier configs
        // change what later ones multiply or heal from.
        var all = AffixProc.All;
        for (int i = 0; i < all.Count; i++)
        {
            var cfg = all[i];
            if (cfg == null || string.IsNullOrEmpty(cfg.id))
            {
                continue;
            }
            BuffInstance bi = atker.GetBuffNum(cfg.id);
            if (bi == null)
            {
                continue;
            }
            // RateOf turns the config and the stack count into a chance in the same 0..1 scale
            // that Random.Range is compared against.
            float rate = AffixProc.RateOf(cfg, bi.intensity);
            if (UnityEngine.Random.Range(0f, 1f) < rate)
            {
                // A successful roll changes damage only when the multiplier is positive and not 1;
                // otherwise the success is just logged.
                if (cfg.procDamageMult > 0f && cfg.procDamageMult != 1f)
                {
                    damage = (int)(damage * cfg.procDamageMult);
                    BattleCombatText.Trigger(atker, cfg.id);
                }
                Debug.Log("[AffixProc] " + cfg.id + " 触发（善）：率 " + rate.ToString("0.###") + "、星数 " + bi.intensity + "、伤害 → " + damage);
            }
            else if (cfg.failHealTargetPct > 0f)
            {
                // The heal is taken from damage before it is zeroed; for example, 150 damage with
                // 0.2 queues 30 healing on the DamageInput for the target.
                int heal = (int)(damage * cfg.failHealTargetPct);
                if (di != null)
                {
                    di.healTargetPending += heal;
                }
                Debug.Log("[AffixProc] " + cfg.id + " 未触发（恶）：率 " + rate.ToString("0.###") + "、星数 " + bi.intensity + "、伤害归零、给 " + (defer != null ? defer.GetBattlerName() : "?") + " 回复 " + heal);
                // Zeroing damage does not stop the loop, but later configs then compute their
                // multipliers and heals from 0.
                damage = 0;
                BattleCombatText.Trigger(atker, cfg.id);
            }
            else if (cfg.failDamageMult >= 0f && cfg.failDamageMult != 1f)
            {
                damage = (int)(damage * cfg.failDamageMult);
                BattleCombatText.Trigger(atker, cfg.id);
            }
        }
        return damage;
    }

    // affix_zhongzhan 触发判定：概率取自 BattleTuning.ZhongzhanProcRate
    internal static bool rollZhongzhan(Battler atker)
    {
        float rate = BattleTuning.ZhongzhanProcRate;
        // A non-positive tuning rate disables the roll entirely, before any buff lookup.
        if (atker == null || rate <= 0f)
        {
            return false;
        }
        if (atker.GetBuffNum(BuffID.affix_zhongzhan) == null)
        {
            return false;
        }
        bool procced = UnityEngine.Random.Range(0f, 1f) < rate;
        if (procced)
        {
            BattleCombatText.Trigger(atker, BuffID.affix_zhongzhan);
        }
        return procced;
    }

    // 霸王花
    internal static void wanbahua(Battler checkone, UnityAction onfinish)
    {
        // Only living enemies holding the buff reroll; every other branch calls onfinish directly.
        if (checkone.battlerTeam == BattlerTeam.Enemy)
        {
            if (checkone.enemyHp > 0)
            {
                BuffInstance b = checkone.GetBuff(BuffID.wanbahua);
                if (b != null)
                {
                    // Random.Range with int arguments excludes the max, so the new intensity is 1
                    // to 4.
                    int actionTimersLeft = UnityEngine.Random.Range(1, 5);
                    b.intensity = actionTimersLeft;
                    // The message is followed by a 0.5 s wait before onfinish, so the announcement
                    // stays readable.
                    BattleMsgPanel.GetInstance().Open("霸王花有" + b.intensity + "根触手在蠢蠢欲动！", BattleManager.GetClearFlag(), () =>
                    {
                        BattleManager.GetInstance().WaitCommon(0.5f, () =>
                        {
                            onfinish();
                        });
                    }, false);
                }
                else
                {
                    onfinish();
                }
            }
            else
            {
                onfinish();
            }
        }
        else
        {
            onfinish();
        }
    }

    // 霸王花
    internal static int wanbahua2(int actionTimersLeft, Battler battler)
    {
        BuffInstance bi = battler.GetBuff(BuffID.wanbahua);
        if (bi != null)
        {
            // While the buff exists, the intensity rolled by wanbahua replaces the battler's
            // action count.
            actionTimersLeft = bi.intensity;
        }
        return actionTimersLeft;
    }

    // 霸王花
    internal static int wanbahua3(int damage, Battler atker, Battler defer)
    {
        if (damage > 0)
        {
            BuffInstance bi = defer.GetBuffNum(BuffID.wanbahua);
            if (bi != null)
            {
                // Damage taken scales by 1 − 0.2 × (4 − intensity): intensity 4 gives ×1, 2 gives
                // ×0.6 and 1 gives ×0.4.
                damage = (int)((float)damage * (1 - 0.2f * (4 - bi.intensity)));
            }
        }
        return damage;
    }

    // 水鬼
    internal static void shuigui(Battler atker)
    {
        BuffInstance bi = atker.GetBuffNum(BuffID.shuigui);
        if (bi != null)
        {
            // Scans the EnemyGroup children directly, so units outside that group are not counted.
            Transform battleAreaTransform = BattleManager.GetInstance().battlerParent.transform.Find("EnemyGroup");
            int aliveCount = 0;
            foreach (Transform item in battleAreaTransform)
            {
                // Only children with exactly this name count; each is flagged isSummon whether
                // alive or not.
                if (item.name.Equals("Waren"))
                {
                    Battler b = item.GetComponent<Battler>();
                    b.isSummon = true;
                    if (b.enemyHp > 0)
                    {
                        aliveCount++;
                    }
                }
            }
            // The live count is written into intensity, which shuigui2 then turns into a rate.
            bi.intensity = aliveCount;
        }
    }

    // 水鬼
    internal static float shuigui2(Battler battler)
    {
        BuffInstance bi = battler.GetBuffNum(BuffID.shuigui);
        if (bi != null)
        {
            // 15% per living unit; 2 alive give 0.3.
            return bi.intensity * 15 / 100f;
        }
        return 0;
    }

    // usingTiedan
    internal static float usingTiedan(Battler battler)
    {
        if (battler.GetBuffNum(BuffID.usingTiedan) != null)
        {
            return 0.5f;
        }
        return 0;
    }

    // zhongGangdan
    internal static int zhongGangdan(int def, Battler atker, Battler defer)
    {
        if (def > 0)
        {
            BuffInstance bi = defer.GetBuffNum(BuffID.zhongGangdan);
            if (bi != null)
            {
                // 10% less defence per stack, clamped to 5 stacks (at most −50%); def 80 with 3
                // stacks gives 56. The long multiply guards the intermediate product.
                def = (int)((long)def * (100 - 10 * (Mathf.Clamp(bi.intensity, 0, 5))) / 100);
            }
        }
        return def;
    }

    // InTheSky
    internal static float InTheSky(BattleCommand bc, Battler defer)
    {
        if (bc.user != null)
        {
            // Returns 5 only for commands with an item whose weapon type is NearDistance; skills
            // and other weapons get 0.
            if (defer.GetBuffNum(BuffID.InTheSky) != null)
            {
                if (bc.itemInstance != null)
                {
                    // itemDataDic is indexed directly, so the item id is expected to be in the
                    // dictionary.
                    if (DataUtil.itemDataDic[bc.itemInstance.id].weaponDistanceType == WeaponDistanceType.NearDistance)
                    {
                        return 5;
                    }
                }
            }
        }
        return 0;
    }

    // legend_xuexing
    internal static int legend_xuexing(Battler battler, int hpmax)
    {
        if (battler.GetBuffNum(BuffID.legend_xuexing) != null)
        {
            // Doubles max HP while the buff is present; the other legend_ hooks double defence,
            // attack or a value the same way.
            return hpmax * 2;
        }
        return hpmax;
    }

    // legend_tiegu
    internal static int legend_tiegu(Battler battler, int def)
    {
        if (battler.GetBuffNum(BuffID.legend_tiegu) != null)
        {
            return def * 2;
        }
        return def;
    }

    // legend_pohuai
    internal static int legend_pohuai(Battler battler, int atk)
    {
        if (battler.GetBuffNum(BuffID.legend_pohuai) != null)
        {
            return atk * 2;
        }
        return atk;
    }

    // legend_gaosu
    internal static int legend_gaosu(Battler battler, int value)
    {
        if (battler.GetBuffNum(BuffID.legend_gaosu) != null)
        {
            return value * 2;
        }
        return value;
    }
    // legend_gaosu
    internal static int legend_gaosu2(int actionTimersLeft, Battler battler)
    {
        // Same buff as legend_gaosu, used at a different call site to double the action count.
        if (battler.GetBuffNum(BuffID.legend_gaosu) != null)
        {
            return actionTimersLeft * 2;
        }
        return actionTimersLeft;
    }

    // affix_zhennv：按层数概率追加伤害，上限取目标 HpMax 的 10% 与物品价值 2 倍中较小者
    internal static int affix_zhennv(int damage, Battler atker, Battler defer, BattleCommand bc)
    {
        BuffInstance bi = atker.GetBuffNum(BuffID.affix_zhennv);
        // Needs an item-based command and a target that is an enemy, or, in local arena mode, any
        // battler on another team.
        if (bi != null && bc != null && bc.itemInstance != null
            && (defer.battlerTeam == BattlerTeam.Enemy || (BattleRules.LocalArena && defer.battlerTeam != atker.battlerTeam)))
        {
            // Chance is 30% + 5% per stack.
            float rate = 0.3f + 0.05f * bi.intensity;
            if (UnityEngine.Random.Range(0f, 1f) < rate)
            {
                int cap = (int)(defer.GetHpMax() * 0.1f);
                int bcap = DataUtil.itemDataDic[bc.itemInstance.id].value * 2;
                // The bonus is added, not multiplied: HpMax 2000 caps at 200, item value 60 caps
                // at 120, so 120 is added.
                return damage + Math.Min(cap, bcap);
            }
        }
        return damage;
    }

    // affix_zhenhun：每层 × 0.1% × 本场损失血量百分比
    internal static float affix_zhenhun(Battler atker)
    {
        BuffInstance bi = atker.GetBuffNum(BuffID.affix_zhenhun);
        if (bi != null)
        {
            // The lost fraction is divided by 0.01 and truncated, so 0.456 becomes 45 whole
            // percent.
            int pct = (int)(atker.GetHpLoseRateForThisBattle() / 0.01f);
            // 0.1% per stack per percent lost: 3 stacks at 45% give 0.135.
            return bi.intensity * 0.001f * pct;
        }
        return 0f;
    }

    // affix_chaohui：30% 概率按件数随机放大伤害
    internal static int affix_chaohui(int damage, Battler atker)
    {
        int count = atker.GetComputerAffixNumById(BuffID.affix_chaohui);
        // Any equipped piece gives a 30% chance; the piece count only widens the range.
        if (count > 0 && UnityEngine.Random.Range(0f, 1f) < 0.3f)
        {
            // The float range is [1, 1 + count/3], so 3 pieces can up to double the damage and 1
            // piece up to ×1.33.
            float max = 1f + count / 3f;
            float rate = UnityEngine.Random.Range(1f, max);
            return (int)(damage * rate);
        }
        return damage;
    }

    // ningsong：每层降低 1% 防御（仅机械目标）
    internal static int ningsong(int def, Battler atker, Battler defer)
    {
        if (def > 0)
        {
            // Only targets that BattleCombatText.Mechanical accepts lose defence.
            if (!BattleCombatText.Mechanical(defer))
            {
                return def;
            }
            BuffInstance bi = defer.GetBuffNum(BuffID.ningsong);
            if (bi != null)
            {
                // 1% per stack, clamped to 0..100; def 200 with 25 stacks gives 150, and 100
                // stacks give 0.
                def = (int)((long)def * (100 - Mathf.Clamp(bi.intensity, 0, 100)) / 100);
            }
        }
        return def;
    }

    // affix_saoshe：使用第二枪械时加 1 层（上限为件数），每层 +1% 伤害
    internal static int affix_saoshe(int damage, BattleCommand bc, Battler atker, Battler defer)
    {
        // Only hits from TankSecond items build or use stacks.
        if (damage > 0 && atker != null && bc.itemInstance != null && bc.itemInstance.itemType == ItemType.TankSecond)
        {
            int count = atker.GetComputerAffixNumById(BuffID.affix_saoshe);
            if (count > 0)
            {
                // The stack is added before the read below, so the current hit already benefits,
                // with count passed as the third argument.
                atker.AddBuffWithIntensity(BuffID.affix_saoshe, 1, count);
                BuffInstance bi = atker.GetBuffNum(BuffID.affix_saoshe);
                if (bi != null)
                {
                    float sum = bi.intensity / 100f;
                    // Intensity is a whole percent; 3 stacks turn 100 into 103.
                    damage = (int)(damage * (1 + sum));
                }
            }
        }
        return damage;
    }

    // affix_jichou：消耗 1 层，本次额外 +100%
    internal static float affix_jichou(Battler battler)
    {
        if (battler.GetBuffNum(BuffID.affix_jichou) != null)
        {
            // Consumes one stack per call and adds a full 100% to the caller's rate, so each stack
            // powers one boosted hit.
            battler.ReduceBuff(BuffID.affix_jichou, 1);
            return 1f;
        }
        return 0;
    }

    // legend_jichou：移除该 buff，本次额外 +100%
    internal static float legend_jichou(Battler battler)
    {
        if (battler.GetBuffNum(BuffID.legend_jichou) != null)
        {
            // The legend version removes the buff outright instead of reducing it.
            battler.RemoveBuff(BuffID.legend_jichou);
            return 1f;
        }
        return 0;
    }

    // affix_jichou / legend_jichou 加层
    internal static void affix_jichou2(Battler defer)
    {
        int count = defer.GetComputerAffixNumById(BuffID.affix_jichou);
        if (count > 0)
        {
            // Called on the defender: gains as many stacks as the equipped affix count, which
            // affix_jichou later spends.
            defer.AddBuffSimple(BuffID.affix_jichou, count);
            BattleCombatText.Trigger(defer, BuffID.affix_jichou);
        }
    }
    internal static void legend_jichou2(Battler defer)
    {
        // Only enemies whose legendAffixId matches gain the buff, which legend_jichou removes on
        // use.
        if (defer.battlerTeam == BattlerTeam.Enemy && BuffID.legend_jichou.Equals(defer.legendAffixId))
        {
            defer.AddBuffWithIntensity(BuffID.legend_jichou, 1, 1);
        }
    }

    // bahuajia：非坦克角色受到的伤害 ×80%
    internal static int bahuajia(int damage, Battler defer)
    {
        // Only defenders on actor rules without a tank get the ×0.8.
        if (defer.UsesActorBattleRules && defer.tankStat == null && defer.GetBuffNum(BuffID.bahuajia) != null)
        {
            return (int)(damage * 0.8f);
        }
        return damage;
    }

    // affix_yuqiang：攻击敌方坦克时伤害 +30%
    internal static int affix_yuqiang(int damage, Battler atker, Battler defer)
    {
        // Needs an enemy defender of Tank type; enemyConfig is read directly, so enemy defenders
        // are expected to have one.
        if (damage > 0 && atker != null && atker.GetBuffNum(BuffID.affix_yuqiang) != null &&
            defer.battlerTeam == BattlerTeam.Enemy && defer.enemyConfig.battlerType == BattlerType.Tank)
        {
            return (int)(damage * 1.3f);
        }
        return damage;
    }

    // UnderTheGround
    internal static float UnderTheGround(BattleCommand bc, Battler defer)
    {
        if (bc.user != null)
        {
            // Unlike InTheSky, any command with a user returns 5 whatever the weapon.
            if (defer.GetBuffNum(BuffID.UnderTheGround) != null)
            {
                return 5;
            }
        }
        return 0;
    }

    // atkUp：攻击力 × 层数 × 2
    internal static int atkUp(Battler battler, int atk)
    {
        BuffInstance bi = battler.GetBuffNum(BuffID.atkUp);
        if (bi != null)
        {
            // Multiplies by twice the stack count: 1 stack gives ×2, 3 stacks give ×6.
            return atk * bi.intensity * 2;
        }
        return atk;
    }

    // atkUp2：每层 +10% 攻击力
    internal static int atkUp2(Battler battler, int atk)
    {
        BuffInstance bi = battler.GetBuffNum(BuffID.atkUp2);
        if (bi != null)
        {
            // 10% per stack; atk 50 with 3 stacks gives 65.
            float rate = 1 + 0.1f * bi.intensity;
            return (int)(atk * rate);
        }
        return atk;
    }

    // shajiaoshoutao
    internal static float shajiaoshoutao(Battler battler)
    {
        if (battler.GetBuffNum(BuffID.shajiaoshoutao) != null)
        {
            // A flat 5% for the caller to add to its rate.
            return 0.05f;
        }
        return 0;
    }

    // shajiaoBlade：命中敌方坦克时给其挂 1 层流血
    internal static void shajiaoBlade(Battler atker, Battler defer)
    {
        if (atker.GetBuffNum(BuffID.shajiaoBlade) != null
            && defer.battlerTeam == BattlerTeam.Enemy
            && defer.enemyConfig.battlerType == BattlerType.Tank)
        {
            // The added liuxue stack makes the target lose 5% of max HP per tick through liuxue().
            defer.AddBuffSimple(BuffID.liuxue, 1);
        }
    }

    // jiang：按 soldier_0002 的数值提升本次伤害，之后移除
    internal static int jiang(int damage, Battler atker)
    {
        if (damage > 0 && atker != null && atker.UsesActorBattleRules)
        {
            BuffInstance bi = atker.GetBuffNum(BuffID.jiang);
            if (bi != null)
            {
                // The buff's intensity is used as the level for soldier_0002's first number; 30
                // means ×1.3.
                int x = DataUtil.skillConfigDic["soldier_0002"].gameObject.GetComponent<I_Number>().GetNumber(bi.intensity)[0];
                float rate = 1 + x / 100f;
                damage = (int)(damage * rate);
                // Single-use: removed after boosting one hit.
                atker.RemoveBuff(BuffID.jiang);
            }
        }
        return damage;
    }

    // hitDown
    internal static float hitDown(Battler battler)
    {
        if (battler.GetBuffNum(BuffID.hitDown) != null)
        {
            // Halves the rate by adding −0.5 while present; dadengtoukui is what applies it.
            return -0.5f;
        }
        return 0;
    }

    // dadengtoukui：命中敌方坦克时使其命中率下降
    internal static void dadengtoukui(Battler atker, Battler defer, BattleCommand bc)
    {
        if (defer != null && atker != null && atker.GetBuffNum(BuffID.dadengtoukui) != null
            && bc.originDistanceType == WeaponDistanceType.NearDistance
            && defer.battlerTeam == BattlerTeam.Enemy
            && defer.enemyConfig != null && defer.enemyConfig.battlerType == BattlerType.Tank)
        {
            defer.AddBuffWithIntensity(BuffID.hitDown, 2, 2);
        }
    }

    // liudan：伤害按目标数平分
    internal static int liudan(int damage, BattleCommand bc)
    {
        if (bc != null && bc.itemInstance != null && bc.itemInstance.id.Equals("am_0003"))
        {
            // Integer division: 100 damage over 3 targets gives 33 each.
            damage /= bc.targets.Count;
        }
        return damage;
    }

    // 物品伤害修正
    internal static int damageFix(int damage, BattleCommand bc)
    {
        if (bc != null && bc.itemInstance != null)
        {
            ItemData itemData = DataUtil.itemDataDic[bc.itemInstance.id];
            // damageFixRate from the item config scales every item-based hit; commands without an
            // item are unchanged.
            damage = (int)(damage * itemData.damageFixRate);
        }
        return damage;
    }

    // 睡眠：受到伤害翻倍并被惊醒
    internal static int sleep(int damage, Battler defer)
    {
        if (damage > 0 && defer.GetBuffNum(BuffID.sleep) != null)
        {
            // Only the first positive hit is doubled, because sleep is removed and beituxi added
            // right after.
            damage *= 2;
            defer.AddBuffWithIntensity(BuffID.beituxi, 1, 1);
            defer.RemoveBuff(BuffID.sleep);
        }
        return damage;
    }

    // jiakechong
    internal static void jiakechong(Battler defer)
    {
        BuffInstance bi = defer.GetBuffNum(BuffID.jiakechong);
        if (bi != null)
        {
            // Each call raises the buff's turnLeft by 1.
            bi.turnLeft++;
        }
    }

    // affix_xietong：玩家下令攻击敌方时，同队带该词条的坦克按概率用第一件坦克武器协同攻击
    internal static void affix_xietong(BattleCommand battleCommand)
    {
        Battler user = battleCommand.user;
        // Assists follow only player-issued commands; assist commands are built with isPlayerSet
        // false, so they cannot trigger further assists.
        if (!battleCommand.isPlayerSet)
        {
            return;
        }
        if (!user.UsesActorBattleRules)
        {
            return;
        }
        // Only commands aimed at the other team qualify, judged by the first target.
        if (battleCommand.targets == null || battleCommand.targets.Count == 0 || battleCommand.targets[0].battlerTeam == user.battlerTeam)
        {
            return;
        }
        foreach (Battler item in BattleManager.GetInstance().battlers)
        {
            // The user itself, other teams, battlers without a tank and anyone already flagged
            // this turn are skipped.
            if (item == user || item.battlerTeam != user.battlerTeam || item.tankStat == null || item.GetBuffNum(BuffID.xietongFlag) != null)
            {
                continue;
            }
            int count = item.GetComputerAffixNumById(BuffID.affix_xietong);
            if (count == 0)
            {
                continue;
            }
            // 20% + 3% per piece: 5 pieces give 0.35.
            float rate = 0.2f + count * 3 / 100f;
            if (UnityEngine.Random.Range(0f, 1f) < rate)
            {
                // The flag is set before the weapon check, so a battler that rolls but cannot
                // attack is still spent until ClearOnBattlerTurnEnd.
                item.AddBuff(BuffID.xietongFlag, 1, 1);
                var weapon = item.tankStat.GetFirstTankWeaponItemInstance();
                if (weapon.Item1 != null)
                {
                    BattleCommand newBC = BattleCommand.NewForTankWeapon(item, weapon.Item1, weapon.Item2);
                    newBC.procAffixId = BuffID.affix_xietong;
                    newBC.isPlayerSet = false;
                    if (newBC.CheckCanUse(false))
                    {
                        // Targets are picked at random with the original first target passed as a
                        // hint, and the assist is inserted at the front of the command queue.
                        ActionUtil.GetRandomTargetsForBC(newBC, (List<Battler> rlist) =>
                        {
                            newBC.targets = rlist;
                            BattleManager.GetInstance().OnAddBattleCommandToFirst(item, newBC);
                        }, battleCommand.targets[0]);
                    }
                }
            }
        }
    }

    // 行动结束时清除协同/反击标记
    internal static void ClearOnBattlerTurnEnd()
    {
        foreach (Battler b in BattleManager.GetInstance().battlers)
        {
            // Removing both flags from every battler lets assists and counters trigger again on
            // the next action.
            b.RemoveBuff(BuffID.xietongFlag);
            b.RemoveBuff(BuffID.fanjiFlag);
        }
    }

    // affix_fanji：被攻击时按概率用第一件坦克武器反击
    internal static void affix_fanji(Battler atker, Battler defer)
    {
        // In local arena mode only defenders on actor rules can counter a battler on another team.
        // Otherwise a counter needs the defender to be on the Player team or the attacker to be on
        // the Enemy team.
        if (BattleRules.LocalArena
            ? (!defer.UsesActorBattleRules || atker.battlerTeam == defer.battlerTeam)
            : (defer.battlerTeam != BattlerTeam.Player && atker.battlerTeam != BattlerTeam.Enemy))
        {
            return;
        }
        if (defer.tankStat == null)
        {
            return;
        }
        if (defer.GetBuffNum(BuffID.fanjiFlag) != null)
        {
            return;
        }
        int count = defer.GetComputerAffixNumById(BuffID.affix_fanji);
        if (count == 0)
        {
            return;
        }
        // Same rate as affix_xietong; the flag limits each defender to one counter until
        // ClearOnBattlerTurnEnd.
        float rate = 0.2f + count * 3 / 100f;
        if (UnityEngine.Random.Range(0f, 1f) < rate)
        {
            defer.AddBuff(BuffID.fanjiFlag, 1, 1);
            var weapon = defer.tankStat.GetFirstTankWeaponItemInstance();
            if (weapon.Item1 != null)
            {
                BattleCommand newBC = BattleCommand.NewForTankWeapon(defer, weapon.Item1, weapon.Item2);
                newBC.procAffixId = BuffID.affix_fanji;
                newBC.isPlayerSet = false;
                if (newBC.CheckCanUse(false))
                {
                    // The attacker is passed as the target hint, and the counter runs before other
                    // queued commands.
                    ActionUtil.GetRandomTargetsForBC(newBC, (List<Battler> rlist) =>
                    {
                        newBC.targets = rlist;
                        BattleManager.GetInstance().OnAddBattleCommandToFirst(defer, newBC);
                    }, atker);
                }
            }
        }
    }

    // banshouluanwu：对坦克/机械目标伤害 × 层数
    internal static int banshouluanwu(int damage, Battler defer, Battler atker)
    {
        if (damage <= 0 || atker == null || defer == null)
        {
            return damage;
        }
        BuffInstance bi = atker.GetBuffNum(BuffID.bashouluanwu);
        if (bi == null)
        {
            return damage;
        }
        // Defenders without enemyConfig give a null type and count as non-mechanical.
        BattlerType? type = defer.enemyConfig?.battlerType;
        bool isMachine = type == BattlerType.Tank || type == BattlerType.Mechanical;
        // In local arena mode, a defender with a tank also qualifies; otherwise only Tank or
        // Mechanical enemies do.
        bool valid = BattleRules.LocalArena
            ? atker.battlerTeam != defer.battlerTeam && (isMachine || defer.tankStat != null)
            : defer.battlerTeam == BattlerTeam.Enemy && isMachine;
        if (!valid)
        {
            return damage;
        }
        // Multiplies by the raw stack count: 1 stack leaves damage unchanged and 3 stacks triple
        // it.
        return damage * bi.intensity;
    }

    // maxieer：攻击力 × 层数
    internal static int maxieer(Battler battler, int atk)
    {
        BuffInstance bi = battler.GetBuffNum(BuffID.maxieer);
        // A single stack does nothing; from 2 stacks on, attack is multiplied by the full count.
        if (bi != null && bi.intensity > 1)
        {
            return atk * bi.intensity;
        }
        return atk;
    }

    // maxieer：每层 +20% 防御
    internal static int maxieer2(int def, Battler defer)
    {
        BuffInstance bi = defer.GetBuffNum(BuffID.maxieer);
        if (bi != null && bi.intensity > 1)
        {
            // Also needs more than 1 stack, but then counts every stack: 3 stacks give ×1.6.
            float rate = 1 + bi.intensity * 0.2f;
            return (int)(def * rate);
        }
        return def;
    }

    // zisekutou：第 4 格起每个空装备栏 +5% 攻击力
    internal static int zisekutou(int atk, Battler atker)
    {
        if (atker.UsesActorBattleRules && atker.GetBuffNum(BuffID.zisekutou) != null)
        {
            int emptyCount = 0;
            // Slots 0 to 2 are not counted; each empty slot from index 3 onward adds 5%, so 2
            // empty slots give ×1.1.
            for (int i = 3; i < atker.actorStat.equiped.Length; i++)
            {
                if (atker.actorStat.equiped[i] == null)
                {
                    emptyCount++;
                }
            }
            float rate = 1 + emptyCount * 0.05f;
            return (int)(atk * rate);
        }
        return atk;
    }

    // 按存档金钱与传奇数提升我方受到的伤害
    internal static int damageGoldLegendFix(int damage, Battler atker, Battler defer)
    {
        // Local arena mode skips this scaling entirely.
        if (BattleRules.LocalArena)
        {
            return damage;
        }
        if (damage > 0 && defer.battlerTeam == BattlerTeam.Player)
        {
            // Integer division: 35000 gold gives 3, and 2500 legend gives 2.
            int goldPart = SaveManager.GetSavePlayer().gold / 10000;
            int legendPart = SaveManager.GetSavePlayer().legend / 1000;
            // With a scale of 1 that is 5, applied as +5% (100 → 105); a positive cap limits it,
            // and a cap of 0 or less disables the limit.
            float pct = (goldPart + legendPart) * BattleTuning.GoldDamageScale;
            if (BattleTuning.GoldDamageCapPct > 0f && pct > BattleTuning.GoldDamageCapPct)
            {
                pct = BattleTuning.GoldDamageCapPct;
            }
            damage = (int)(damage * (1 + 0.01f * pct));
        }
        return damage;
    }

    // 按游戏难度修正伤害
    internal static int damageFixByGameDifficulty(int damage, Battler atker, Battler defer)
    {
        if (BattleRules.LocalArena)
        {
            return damage;
        }
        if (damage > 0)
        {
            float rate = 1f;
            // Difficulties other than 0, 2 and 3 keep the rate at 1.
            int difficulty = SaveManager.GetSavePlayer().gameDifficulty;
            if (atker != null && atker.battlerTeam == BattlerTeam.Player)
            {
                if (difficulty == 0)
                {
                    rate = 1.2f;
                }
                else if (difficulty == 2)
                {
                    rate = 0.8f;
                }
                else if (difficulty == 3)
                {
                    rate = 0.5f;
                }
            }
            // The defender check runs second, so when both battlers are on the Player team the
            // defender's rate wins. At difficulty 2, players deal ×0.8 and take ×1.2.
            if (defer.battlerTeam == BattlerTeam.Player)
            {
                if (difficulty == 0)
                {
                    rate = 0.8f;
                }
                else if (difficulty == 2)
                {
                    rate = 1.2f;
                }
                else if (difficulty == 3)
                {
                    rate = 1.5f;
                }
            }
            damage = (int)(damage * rate);
        }
        return damage;
    }

    // bianxingchong：我方非火焰伤害命中敌方时，随机召回一只已阵亡且未激活的敌方单位
    internal static void bianxingchong(DamageInput damageInput, Battler atker, Battler defer)
    {
        // Triggers only on positive, non-Fire damage from the Player team against an enemy.
        if (defer.battlerTeam == BattlerTeam.Enemy && atker.battlerTeam == BattlerTeam.Player && damageInput.type != DamageType.Fire && damageInput.damage > 0)
        {
            List<Battler> deadList = new List<Battler>();
            foreach (Transform item in BattleManager.GetInstance().battlerParent.transform.Find("EnemyGroup"))
            {
                Battler b = item.GetComponent<Battler>();
                // Candidates are enemies with no HP whose GameObject is inactive in the hierarchy.
                if (b.enemyHp <= 0 && !b.gameObject.activeInHierarchy)
                {
                    deadList.Add(b);
                }
            }
            if (deadList.Count > 0)
            {
                // The int Random.Range excludes the max, so the index is always within the list.
                Battler summon = deadList[UnityEngine.Random.Range(0, deadList.Count)];
                if (summon != null)
                {
                    StringUtil.GetNameById(summon.id);
                    BattleManager.GetInstance().HandleSummon(summon);
                }
            }
        }
    }

    // kangsuanmianju：中酸率 -20%
    internal static float kangsuanmianju(Battler defer, float zhongsuanRate)
    {
        if (defer.UsesActorBattleRules && defer.tankStat == null && defer.GetBuffNum(BuffID.kangsuanmianju) != null)
        {
            // Lowers the caller's acid chance by 0.2 for actor defenders without a tank.
            zhongsuanRate -= 0.2f;
        }
        return zhongsuanRate;
    }

    // chongzhuang：无坦克或坦克 SP 为 0 时受到伤害翻倍
    internal static int chongzhuang(int damage, Battler atker, Battler defer)
    {
        if (damage > 0)
        {
            // In local arena mode, defenders on actor rules hit by another team qualify; otherwise
            // only enemy-on-player hits do.
            bool valid = BattleRules.LocalArena
                ? defer.UsesActorBattleRules && atker.battlerTeam != defer.battlerTeam
                : atker.battlerTeam == BattlerTeam.Enemy && defer.battlerTeam == BattlerTeam.Player;
            if (valid && defer.GetBuffNum(BuffID.chongzhuang) != null)
            {
                // Damage doubles when the defender has no tank or its tank's SP is exactly 0.
                if (defer.tankStat == null || defer.tankStat.sp == 0)
                {
                    damage *= 2;
                }
            }
        }
        return damage;
    }
}
