/*
 * Static helpers that run battle actions and post-battle rewards as callback chains, where each
 * step finishes by invoking the next step's UnityAction instead of returning a value. Melee
 * strikes play their hit animation first and queue a damage input in the shared static list;
 * HandleNearAtkDamage later drains that queue in order. Target picking resolves the battler list
 * for a command's range, then either picks directly or opens a range selector and forwards its
 * result. Item drops and level-ups pop one entry per message panel and re-enter themselves from
 * the panel's close callback, so every message must be dismissed before the next is shown and the
 * caller's onfinish runs last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class ActionUtil
{
    /// <summary>
    /// Shared queue of (target, damage input) pairs: HandleNearAtk appends one pair per strike and
    /// HandleNearAtkDamage removes them from the front, so all callers share one FIFO across the
    /// whole class.
    /// </summary>
    public static List<(Battler, DamageInput)> HandleNearAtkDamageInputList = new();

    /// <summary>
    /// Records the hit, shows the hit reaction at once, and applies the damage only after the
    /// defense animation completes, so numbers appear after the impact visuals; onfinish fires from
    /// the damage callback.
    /// </summary>
    internal static void HandleDamageCommon(Battler user, Battler target, GameObject defAnim, bool isFeetAnim, DamageInput damageInput, UnityAction onfinish)
    {
        BattleManager.GetInstance().NoteRealHit(user, target);
        BattleHitReaction.Present(damageInput);
        HandleDefAnim(target, defAnim, isFeetAnim, () =>
        {
            BattleManager.GetInstance().ApplyDamageCommon(damageInput, () =>
            {
                onfinish();
            }, false);
        }, false);
    }

    /// <summary>
    /// Plays a one-shot hit effect on the target and always ends by calling onfinish exactly once,
    /// either immediately or from the animation's end callback.
    /// </summary>
    internal static void HandleDefAnim(Battler target, GameObject defAnim, bool isFeetAnim, UnityAction onfinish, bool flip = false)
    {
        // While this suppression check holds for the target, no effect object is created at all.
        if (TorsaVia.WorldBoss.WorldBossVehicleSkinFx.SuppressingLegacyImpact(target))
        {
            onfinish?.Invoke();
            return;
        }
        if (defAnim == null)
        {
            onfinish();
            return;
        }
        // The clone is parented to the target so it follows the target if it moves during
        // playback.
        GameObject defAnimIns = UnityEngine.Object.Instantiate(defAnim);
        defAnimIns.transform.SetParent(target.transform);
        defAnimIns.transform.position = target.GetDefAnimPos(isFeetAnim);
        if (flip)
        {
            // flip turns the effect 180 degrees about the Y axis to mirror its facing.
            defAnimIns.transform.rotation = Quaternion.Euler(0, 180, 0);
        }
        if (defAnimIns.activeSelf == false)
        {
            defAnimIns.SetActive(true);
        }
        // Checks whether the target is still active in the scene; a hidden or destroyed target
        // cannot play the animation.
        bool targetUp = target != null && target.gameObject != null && target.gameObject.activeInHierarchy;
        I_Anim anim = defAnimIns.GetComponent<I_Anim>();
        // With no I_Anim on the clone, or the clone or target inactive, the callback would never
        // fire, so the clone is destroyed and onfinish is called right away instead of being tied
        // to the animation.
        if (anim == null || !defAnimIns.activeInHierarchy || !targetUp)
        {
            UnityEngine.Debug.LogWarning("[ActionUtil] 受击动画不播、只接回调（绝不把动作链挂在这里）：" +
                "defAnim=" + defAnim.name + " 有I_Anim=" + (anim != null) +
                " 克隆体在场=" + defAnimIns.activeInHierarchy +
                " 目标在场=" + targetUp +
                (target != null ? "（" + target.name + "）" : "（target 为空）"));
            UnityEngine.Object.Destroy(defAnimIns);
            onfinish();
            return;
        }
        anim.AnimStart(() =>
        {
            // Hidden before Destroy because Destroy takes effect only at the end of the frame.
            defAnimIns.SetActive(false);
            UnityEngine.Object.Destroy(defAnimIns);
            onfinish();
        });
    }

    internal static string GetActName(GameObject go)
    {
        return StringUtil.GetNameById(go.name);
    }

    /// <summary>
    /// Resolves the battlers for an automatic command and hands them to onfinish; only the ranges
    /// handled below invoke onfinish, and the three area ranges deliver their result asynchronously
    /// through a selector.
    /// </summary>
    internal static void GetRandomTargetsForBC(BattleCommand autoBC, UnityAction<List<Battler>> onfinish, Battler targetDefault = null)
    {
        List<Battler> allBattlers = BattleManager.GetInstance().GetTargetListByRange(autoBC.user, autoBC.originRange);

        List<Battler> targets = new List<Battler>();
        // Single-target ranges use targetDefault when given, otherwise a random entry;
        // Random.Range with ints excludes the upper bound, so with 3 candidates the index is 0, 1
        // or 2.
        if (autoBC.originRange == AttackRange.SingleEnemy || autoBC.originRange == AttackRange.SingleFriend)
        {
            if (targetDefault == null)
            {
                // An empty candidate list would make Random.Range(0, 0) return 0 and the index
                // fail, so an empty target list is passed on with a warning.
                if (allBattlers.Count == 0)
                {
                    UnityEngine.Debug.LogWarning("[ActionUtil] GetRandomTargetsForBC：目标表为空（" + autoBC.originRange + "）⇒ 交空目标跳过（不抛）");
                    onfinish(targets);
                    return;
                }
                targets.Add(allBattlers[UnityEngine.Random.Range(0, allBattlers.Count)]);
            }
            else
            {
                targets.Add(targetDefault);
            }
            onfinish(targets);
            return;
        }

        if (autoBC.originRange == AttackRange.AllEnemy || autoBC.originRange == AttackRange.AllFriend)
        {
            targets.AddRange(allBattlers);
            onfinish(targets);
            return;
        }

        if (autoBC.originRange == AttackRange.Self)
        {
            targets.Add(autoBC.user);
            onfinish(targets);
            return;
        }

        if (autoBC.originRange == AttackRange.ThroughEnemy)
        {
            // Area ranges need an aim battler; with no default and no candidates there is nothing
            // to aim at, so an empty list is passed on.
            if (targetDefault == null && allBattlers.Count == 0)
            {
                UnityEngine.Debug.LogWarning("[ActionUtil] GetRandomTargetsForBC：目标表为空（" + autoBC.originRange + "）⇒ 交空目标跳过（不抛）");
                onfinish(targets);
                return;
            }
            Battler battlerAim = (targetDefault == null) ? allBattlers[UnityEngine.Random.Range(0, allBattlers.Count)] : targetDefault;
            // In local arena mode the chosen aim is also stored on the command.
            if (BattleRules.LocalArena) { autoBC.arenaAim = battlerAim; }
            // The line selector runs from the user's position toward the aim point and returns the
            // battlers it covers from allBattlers.
            RangeSelectLine.GetInstance().Open(allBattlers, autoBC.user.transform.position, battlerAim.GetRangeAimPos(), false, (rsl) =>
            {
                onfinish(rsl);
            });
            return;
        }

        if (autoBC.originRange == AttackRange.CircleEnemy)
        {
            if (targetDefault == null && allBattlers.Count == 0)
            {
                UnityEngine.Debug.LogWarning("[ActionUtil] GetRandomTargetsForBC：目标表为空（" + autoBC.originRange + "）⇒ 交空目标跳过（不抛）");
                onfinish(targets);
                return;
            }
            Battler battlerAim = (targetDefault == null) ? allBattlers[UnityEngine.Random.Range(0, allBattlers.Count)] : targetDefault;
            if (BattleRules.LocalArena) { autoBC.arenaAim = battlerAim; }
            // The circle selector is centered on the aim point only, without the user's position.
            RangeSelectCircle.GetInstance().Open(allBattlers, battlerAim.GetRangeAimPos(), false, (rsl) =>
            {
                onfinish(rsl);
            });
            return;
        }

        if (autoBC.originRange == AttackRange.SectorEnemy)
        {
            if (targetDefault == null && allBattlers.Count == 0)
            {
                UnityEngine.Debug.LogWarning("[ActionUtil] GetRandomTargetsForBC：目标表为空（" + autoBC.originRange + "）⇒ 交空目标跳过（不抛）");
                onfinish(targets);
                return;
            }
            Battler battlerAim = (targetDefault == null) ? allBattlers[UnityEngine.Random.Range(0, allBattlers.Count)] : targetDefault;
            if (BattleRules.LocalArena) { autoBC.arenaAim = battlerAim; }
            // The sector selector, like the line, takes the user's position as its origin and the
            // aim point as its direction.
            RangeSelectSector.GetInstance().Open(allBattlers, autoBC.user.transform.position, battlerAim.GetRangeAimPos(), false, (rsl) =>
            {
                onfinish(rsl);
            });
            return;
        }
    }

    /// <summary>
    /// Shows one dropped item per call and recurses from the panel callback with getindex + 1 until
    /// BattleParam.getItems is empty, then calls onfinish.
    /// </summary>
    internal static void HandleBattleWinGetItem(UnityAction onfinish, int getindex, bool isInBattle)
    {
        // Before the first item in battle, server settlement fills BattleParam first, and the
        // method restarts at index 0 once it completes.
        if (getindex == 0 && isInBattle && ServerBattleDropClient.NeedServerSettlement)
        {
            ServerBattleDropClient.SettleIntoBattleParam(true, false, () =>
            {
                HandleBattleWinGetItem(onfinish, 0, isInBattle);
            });
            return;
        }
        if (BattleParam.getItems != null && BattleParam.getItems.Count > 0)
        {
            string startstr = isInBattle ? "从残骸中发现了" : "获得了";
            // Takes the dictionary's first entry in enumeration order and removes it before
            // showing it, so lastItem reflects whether anything remains after this one.
            KeyValuePair<string, BattleParamGetItem> kvp = BattleParam.getItems.ElementAt(0);
            BattleParam.getItems.Remove(kvp.Key);
            bool lastItem = BattleParam.getItems.Count == 0;

            string getItemStr = null;
            ItemInstance itemInstance = kvp.Value != null ? kvp.Value.item : null;
            // Entries without a prebuilt instance get one built from item data, copying instance
            // id and drop token from the entry.
            if (itemInstance == null)
            {
                ItemData itemData = DataUtil.itemDataDic[kvp.Key];
                if (DataUtil.IsHumanItem(itemData.itemType))
                {
                    int num = kvp.Value.num;
                    // Human equipment is always granted as a single piece; other human items keep
                    // their count but lose the legend flag.
                    if (DataUtil.IsHumanEquip(itemData.itemType))
                    {
                        num = 1;
                    }
                    else
                    {
                        kvp.Value.isLegend = false;
                    }
                    // Legend is only applied in battle: outside battle isInBattle && isLegend is
                    // false regardless of the entry.
                    itemInstance = new ItemInstance(kvp.Key, num, isInBattle && kvp.Value.isLegend, kvp.Value.enemyLevel, kvp.Value.enemyLegend);
                    itemInstance.instanceId = kvp.Value.instanceId;
                    itemInstance.dropToken = kvp.Value.dropToken;
                }
                else
                {
                    itemInstance = new ItemInstance(kvp.Key, 1, isInBattle && kvp.Value.isLegend, kvp.Value.enemyLevel, kvp.Value.enemyLegend);
                    itemInstance.instanceId = kvp.Value.instanceId;
                    itemInstance.dropToken = kvp.Value.dropToken;
                }
            }

            if (itemInstance == null)
            {
                HandleBattleWinGetItem(onfinish, getindex, isInBattle);
                return;
            }
            else
            {
                // The item is granted before the message opens, so it is already in the bag or
                // warehouse whether or not the player reads the message.
                GrantGetItem(itemInstance, isInBattle);
                // Counts above 1 get a ×count suffix, e.g. 3 shells end with ×3.
                if (itemInstance.num > 1)
                {
                    getItemStr = startstr + $"{itemInstance.GetShowName()}×{itemInstance.num}！";
                }
                else
                {
                    getItemStr = startstr + $"{itemInstance.GetShowName()}！";
                }
            }

            if (isInBattle)
            {
                // In battle only index 0 opens as first and only the last item shows the button.
                bool isFirst = (getindex == 0);
                bool showBtn = lastItem;
                BattleMsgPanel.GetInstance().Open(getItemStr, isFirst, () =>
                {
                    if (lastItem)
                    {
                        onfinish();
                    }
                    else
                    {
                        HandleBattleWinGetItem(onfinish, getindex + 1, isInBattle);
                    }
                }, showBtn);
            }
            else
            {
                // Outside battle messages are grouped by four: with 6 items, indices 0 and 4 open
                // as first, and 3 and 5 show the button.
                bool showBtn = (lastItem) || ((getindex % 4) == 3);
                bool isFirst = (getindex % 4) == 0;
                TaskRewardMsgPanel.GetInstance().Open(getItemStr, isFirst, () =>
                {
                    if (lastItem)
                    {
                        onfinish();
                    }
                    else
                    {
                        HandleBattleWinGetItem(onfinish, getindex + 1, isInBattle);
                    }
                }, showBtn);
            }
        }
        else
        {
            onfinish();
        }
    }

    /// <summary>
    /// Delegates placing the item to ItemGrant, which chooses bag or warehouse.
    /// </summary>
    static void GrantGetItem(ItemInstance itemInstance, bool isInBattle)
    {
        ItemGrant.GrantToBagOrWarehouse(itemInstance);
    }

    /// <summary>
    /// Handles one level-up per pass over the living actors, shows its messages, then calls itself
    /// again so further qualifying actors are handled in turn; onfinish runs once none qualifies.
    /// </summary>
    internal static void HandleLevelUp(UnityAction onfinish, bool isInBattle)
    {
        ActorStat levelUpActorStat = null;
        foreach (ActorStat actorStat in SaveManager.GetSavePlayer().actors)
        {
            if (actorStat.hp > 0)
            {
                // With the cap enabled, actors at or above MaxLevel never level here; their exp is
                // clamped to MaxLevelExpCap and they are skipped.
                if (RuntimeTuning.MaxLevelEnabled && actorStat.level >= RuntimeTuning.MaxLevel)
                {
                    int cap = RuntimeTuning.MaxLevelExpCap;
                    if (actorStat.exp > cap)
                    {
                        actorStat.exp = cap;
                    }
                    continue;
                }
                int expMax = DataUtil.GetExpMax(actorStat.level);
                // The first living actor in save order whose exp reaches the threshold for its
                // level is chosen, and the scan stops there.
                if (actorStat.exp >= expMax)
                {
                    levelUpActorStat = actorStat;
                    break;
                }
            }
        }
        if (levelUpActorStat != null)
        {
            ActorConfig ac = DataUtil.actorConfigDic[levelUpActorStat.id];
            ProfConfig pc = DataUtil.profConfigDic[ac.prof.ToString()];
            // The profession config computes the stat growth for this level-up; growAP is then
            // consumed field by field by HandleLevelUpMsg.
            ActorProperty growAP = pc.OnLevelUpGetActorPropertyChange(levelUpActorStat);
            // getindex is 0 here, so the level-up message always opens as first and the stat
            // messages continue at index 1.
            int getindex = 0;
            if (isInBattle)
            {
                bool isFirst = (getindex % 3 == 0);
                BattleSEManager.GetInstance().OnLevelUp();
                BattleMsgPanel.GetInstance().Open($"{ActorNameLookup.Of(levelUpActorStat.id)}水平提高了！", isFirst, () =>
                {
                    HandleLevelUpMsg(() =>
                    {
                        HandleLevelUp(onfinish, isInBattle);
                    }, getindex + 1, growAP, levelUpActorStat, isInBattle);
                }, false);
            }
            else
            {
                bool isFirst = (getindex % 4 == 0);
                AudioSEManager.GetInstance().OnLevelUp();
                TaskRewardMsgPanel.GetInstance().Open($"{ActorNameLookup.Of(levelUpActorStat.id)}水平提高了！", isFirst, () =>
                {
                    HandleLevelUpMsg(() =>
                    {
                        HandleLevelUp(onfinish, isInBattle);
                    }, getindex + 1, growAP, levelUpActorStat, isInBattle);
                }, false);
            }
        }
        else
        {
            onfinish();
        }
    }

    /// <summary>
    /// Shows one stat gain per call in a fixed order (strength, speed, stamina, drive level, battle
    /// level, max HP, skill points, new skills) and zeroes each shown field in its callback, so the
    /// next call moves to the next nonzero field.
    /// </summary>
    static void HandleLevelUpMsg(UnityAction onfinish, int getindex, ActorProperty growAP, ActorStat actorStat, bool isInBattle)
    {
        if (isInBattle)
        {
            // In battle the button stays hidden until the last message: the skill point message
            // when no new skills follow, or the last new skill message.
            bool isFirst = (getindex == 0);
            bool showBtn = false;
            if (growAP.strength > 0)
            {
                // Strength keeps up to one decimal with the 0.# format, e.g. 2.5 shows as 2.5 and
                // 3.0 as 3; the other stats are cast to int, which drops the fraction, e.g. 2.7
                // shows as 2.
                BattleMsgPanel.GetInstance().Open($"力量提高{growAP.strength.ToString("0.#")}！", isFirst, () =>
                {
                    growAP.strength = 0;
                    HandleLevelUpMsg(onfinish, getindex + 1, growAP, actorStat, isInBattle);
                }, showBtn);
                return;
            }
            if (growAP.speed > 0)
            {
                BattleMsgPanel.GetInstance().Open($"速度提高{(int)growAP.speed}！", isFirst, () =>
                {
                    growAP.speed = 0;
                    HandleLevelUpMsg(onfinish, getindex + 1, growAP, actorStat, isInBattle);
                }, showBtn);
                return;
            }
            if (growAP.stamina > 0)
            {
                BattleMsgPanel.GetInstance().Open($"体力提高{(int)growAP.stamina}！", isFirst, () =>
                {
                    growAP.stamina = 0;
                    HandleLevelUpMsg(onfinish, getindex + 1, growAP, actorStat, isInBattle);
                }, showBtn);
                return;
            }
            if (growAP.tankLevel > 0)
            {
                BattleMsgPanel.GetInstance().Open($"驾驶L提高{(int)growAP.tankLevel}！", isFirst, () =>
                {
                    growAP.tankLevel = 0;
                    HandleLevelUpMsg(onfinish, getindex + 1, growAP, actorStat, isInBattle);
                }, showBtn);
                return;
            }
            if (growAP.battleLevel > 0)
            {
                BattleMsgPanel.GetInstance().Open($"战斗L提高{(int)growAP.battleLevel}！", isFirst, () =>
                {
                    growAP.battleLevel = 0;
                    HandleLevelUpMsg(onfinish, getindex + 1, growAP, actorStat, isInBattle);
                }, showBtn);
                return;
            }
            if (growAP.hpMax > 0)
            {
                BattleMsgPanel.GetInstance().Open($"HP增加最大值{growAP.hpMax}！", isFirst, () =>
                {
                    growAP.hpMax = 0;
                    HandleLevelUpMsg(onfinish, getindex + 1, growAP, actorStat, isInBattle);
                }, showBtn);
                return;
            }
            if (growAP.skillPoint > 0)
            {
                showBtn = showBtn || growAP.newSkillIds.Count == 0;
                BattleMsgPanel.GetInstance().Open($"获得了{(int)growAP.skillPoint}PT增幅点数！", isFirst, () =>
                {
                    growAP.skillPoint = 0;
                    HandleLevelUpMsg(onfinish, getindex + 1, growAP, actorStat, isInBattle);
                }, showBtn);
                return;
            }
            if (growAP.newSkillIds.Count > 0)
            {
                // The skill id is removed from the list before the panel opens, so the recursion
                // shows each new skill once.
                string id = growAP.newSkillIds[0];

                growAP.newSkillIds.RemoveAt(0);

                SkillConfig skillConfig = DataUtil.skillConfigDic[id];
                // The skill is added to the actor as soon as its message opens, not when it is
                // dismissed.
                actorStat.skills.Add(new SkillInstance(id));
                showBtn = showBtn || growAP.newSkillIds.Count == 0;
                BattleMsgPanel.GetInstance().Open($"学会了{skillConfig.GetSkillName(1)}！", isFirst, () =>
                {
                    HandleLevelUpMsg(onfinish, getindex + 1, growAP, actorStat, isInBattle);
                }, showBtn);
                return;
            }
            // Reached once every field is zero or below and the skill list is empty.
            onfinish();
            return;
        }
        else
        {
            // Outside battle messages are grouped by four by getindex: starting at 1, strength,
            // speed and stamina take indices 1 to 3 with the button at 3, and drive level at 4
            // opens a new group.
            bool isFirst = (getindex % 4 == 0);
            bool showBtn = (getindex % 4) == 3;
            if (growAP.strength > 0)
            {
                TaskRewardMsgPanel.GetInstance().Open($"力量提高{growAP.strength.ToString("0.#")}！", isFirst, () =>
                {
                    growAP.strength = 0;
                    HandleLevelUpMsg(onfinish, getindex + 1, growAP, actorStat, isInBattle);
                }, showBtn);
                return;
            }
            if (growAP.speed > 0)
            {
                TaskRewardMsgPanel.GetInstance().Open($"速度提高{(int)growAP.speed}！", isFirst, () =>
                {
                    growAP.speed = 0;
                    HandleLevelUpMsg(onfinish, getindex + 1, growAP, actorStat, isInBattle);
                }, showBtn);
                return;
            }
            if (growAP.stamina > 0)
            {
                TaskRewardMsgPanel.GetInstance().Open($"体力提高{(int)growAP.stamina}！", isFirst, () =>
                {
                    growAP.stamina = 0;
                    HandleLevelUpMsg(onfinish, getindex + 1, growAP, actorStat, isInBattle);
                }, showBtn);
                return;
            }
            if (growAP.tankLevel > 0)
            {
                TaskRewardMsgPanel.GetInstance().Open($"驾驶L提高{(int)growAP.tankLevel}！", isFirst, () =>
                {
                    growAP.tankLevel = 0;
                    HandleLevelUpMsg(onfinish, getindex + 1, growAP, actorStat, isInBattle);
                }, showBtn);
                return;
            }
            if (growAP.battleLevel > 0)
            {
                TaskRewardMsgPanel.GetInstance().Open($"战斗L提高{(int)growAP.battleLevel}！", isFirst, () =>
                {
                    growAP.battleLevel = 0;
                    HandleLevelUpMsg(onfinish, getindex + 1, growAP, actorStat, isInBattle);
                }, showBtn);
                return;
            }
            if (growAP.hpMax > 0)
            {
                TaskRewardMsgPanel.GetInstance().Open($"HP增加最大值{growAP.hpMax}！", isFirst, () =>
                {
                    growAP.hpMax = 0;
                    HandleLevelUpMsg(onfinish, getindex + 1, growAP, actorStat, isInBattle);
                }, showBtn);
                return;
            }
            if (growAP.skillPoint > 0)
            {
                showBtn = showBtn || growAP.newSkillIds.Count == 0;
                TaskRewardMsgPanel.GetInstance().Open($"获得了{(int)growAP.skillPoint}PT增幅点数！", isFirst, () =>
                {
                    growAP.skillPoint = 0;
                    HandleLevelUpMsg(onfinish, getindex + 1, growAP, actorStat, isInBattle);
                }, showBtn);
                return;
            }
            if (growAP.newSkillIds.Count > 0)
            {
                string id = growAP.newSkillIds[0];

                growAP.newSkillIds.RemoveAt(0);

                SkillConfig skillConfig = DataUtil.skillConfigDic[id];
                actorStat.skills.Add(new SkillInstance(id));
                showBtn = showBtn || growAP.newSkillIds.Count == 0;
                TaskRewardMsgPanel.GetInstance().Open($"学会了{skillConfig.GetSkillName(1)}！", isFirst, () =>
                {
                    HandleLevelUpMsg(onfinish, getindex + 1, growAP, actorStat, isInBattle);
                }, showBtn);
                return;
            }
            onfinish();
            return;
        }
    }

    /// <summary>
    /// Attaches a visible clone of the weapon config prefab, named holdWeapon, to the battler at
    /// the config's weaponPos; the returned config is the prefab's component, not the clone's.
    /// </summary>
    internal static BattleWeaponConfig PlayerHoldWeapon(string id, Battler battler)
    {
        GameObject battleWeaponConfigPrefab = PrefabUtil.GetBattleWeaponConfig(id);
        BattleWeaponConfig battleWeaponConfig = battleWeaponConfigPrefab.GetComponent<BattleWeaponConfig>();

        GameObject HoldWeaponObj = UnityEngine.Object.Instantiate(battleWeaponConfigPrefab);
        HoldWeaponObj.name = "holdWeapon";
        HoldWeaponObj.transform.SetParent(battler.gameObject.transform);
        HoldWeaponObj.transform.localPosition = battleWeaponConfig.weaponPos;

        return battleWeaponConfig;
    }

    /// <summary>
    /// Same as PlayerHoldWeapon but leaves the clone inactive; HandleNearAtk activates it at the
    /// start of each strike.
    /// </summary>
    internal static BattleWeaponConfig PlayerHoldWeaponNearAtk(string id, Battler battler)
    {
        GameObject battleWeaponConfigPrefab = PrefabUtil.GetBattleWeaponConfig(id);
        BattleWeaponConfig battleWeaponConfig = battleWeaponConfigPrefab.GetComponent<BattleWeaponConfig>();

        GameObject HoldWeaponObj = UnityEngine.Object.Instantiate(battleWeaponConfigPrefab);
        HoldWeaponObj.name = "holdWeapon";
        HoldWeaponObj.transform.SetParent(battler.gameObject.transform);
        HoldWeaponObj.transform.localPosition = battleWeaponConfig.weaponPos;
        HoldWeaponObj.gameObject.SetActive(false);
        return battleWeaponConfig;
    }

    /// <summary>
    /// Starts a buff effect on the target at its feet position and then sends the matching buff
    /// state to team battle peers.
    /// </summary>
    internal static void CreateBuffAnimObj(Battler target, string animId)
    {
        GameObject buffAnimObjPrefab = PrefabUtil.GetAnimObj(animId);
        GameObject buffAnimObj = UnityEngine.Object.Instantiate(buffAnimObjPrefab);
        buffAnimObj.name = animId;
        buffAnimObj.transform.SetParent(target.gameObject.transform);
        buffAnimObj.transform.position = target.GetDefAnimPos(true);
        // The end callback is empty, so the effect object is not destroyed here.
        buffAnimObj.GetComponent<I_Anim>().AnimStart(() => { });

        try
        {
            if (target != null && !string.IsNullOrEmpty(animId))
            {
                BuffInstance bi = null;
                // Finds the first buff on the target with the same anim id; without one, nothing
                // is broadcast.
                foreach (KeyValuePair<string, BuffInstance> kv in target.battleBuffDic)
                {
                    if (kv.Value != null && kv.Value.animId == animId) { bi = kv.Value; break; }
                }
                if (bi != null)
                {
                    TeamBattleClient.BroadcastBuff(target, bi.id, false, bi.turnLeft, bi.intensity, bi.animId, bi.remark);
                }
            }
        }
        catch { }
    }

    /// <summary>
    /// Limits a command's repeat count to what its ammo allows: e.g. ammo 2 with mod 3 and
    /// originTimes 10 gives 6, and ammo 0 gives 0; a negative ammoNum leaves originTimes unchanged.
    /// </summary>
    internal static void FixOriginTimesByAmmoNum(BattleCommand bc)
    {
        if (bc.itemInstance == null) { return; }
        if (bc.itemInstance.ammoNum >= 0)
        {
            int newOriginTimes = Mathf.Min(bc.itemInstance.ammoNum * bc.originTimesMod, bc.originTimes);
            bc.originTimes = newOriginTimes;
        }
    }

    /// <summary>
    /// Applies the queued melee damage one entry at a time in queue order, recursing from each
    /// damage callback and calling onfinish once the queue is empty.
    /// </summary>
    public static void HandleNearAtkDamage(UnityAction onfinish, int handleIndex)
    {
        if (HandleNearAtkDamageInputList.Count > 0)
        {
            (Battler, DamageInput) kvp = HandleNearAtkDamageInputList[0];
            HandleNearAtkDamageInputList.RemoveAt(0);
            // Entries whose battler has no HP left are dropped without applying damage.
            if (kvp.Item1.GetHp() > 0)
            {
                // The last argument is false for the first entry processed and true for every
                // later one.
                BattleManager.GetInstance().ApplyDamageCommon(kvp.Item2, () =>
                {
                    HandleNearAtkDamage(onfinish, handleIndex + 1);
                }, handleIndex != 0);
            }
            else
            {
                HandleNearAtkDamage(onfinish, handleIndex + 1);
            }
        }
        else
        {
            onfinish();
        }
    }

    /// <summary>
    /// Plays one melee strike per call against the same target and recurses from the hit animation
    /// callback until originTimes reaches 0; damage is only queued here, not applied.
    /// </summary>
    internal static void HandleNearAtk(int originTimes, BattleCommand bc, AudioClip defAC, SpriteRenderer playerSR, Sprite[] playerSpriteArr,
        SpriteRenderer holdWeaponSR, BattleWeaponConfig bwc, GameObject holdWeaponObj, Vector3 startpos, Vector3 endpos, Battler target, UnityAction onfinish)
    {
        // After the last strike the held weapon is removed and the user returns to startpos with
        // sprite 0; playerSpriteArr needs at least 4 entries and nearAtkArr at least 2.
        if (originTimes == 0)
        {
            holdWeaponObj.SetActive(false);
            UnityEngine.Object.Destroy(holdWeaponObj);
            bc.user.transform.position = startpos;
            playerSR.sprite = playerSpriteArr[0];
            onfinish();
            return;
        }

        bc.user.transform.position = startpos;
        playerSR.sprite = playerSpriteArr[3];
        holdWeaponObj.gameObject.SetActive(true);
        holdWeaponSR.sprite = bwc.nearAtkArr[0];
        // 0.1 seconds after the wind-up pose, the user moves to endpos with the strike frames and
        // the hit sound plays on the target.
        BattleManager.GetInstance().WaitCommon(0.1f, () =>
        {
            bc.user.transform.position = endpos;
            playerSR.sprite = playerSpriteArr[1];
            holdWeaponSR.sprite = bwc.nearAtkArr[1];
            target.PlaySE(defAC);
            HandleDefAnim(target, bwc.defAnim, false, () =>
            {
                // Each finished strike adds one input, so originTimes 3 leaves three entries for
                // HandleNearAtkDamage.
                originTimes--;
                HandleNearAtkDamageInputList.Add((target, new DamageInput(bc, target, DamageType.Normal)));
                HandleNearAtk(originTimes, bc, defAC, playerSR, playerSpriteArr, holdWeaponSR, bwc, holdWeaponObj, startpos, endpos, target, onfinish);
            });
        });
    }
}
