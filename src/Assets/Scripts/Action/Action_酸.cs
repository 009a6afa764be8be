/*
 * Single-target attack that runs on its own rather than through BaseAtkAction. Excute picks one
 * random enemy from the battle's SingleEnemy range, builds its DamageInput and shows the attack
 * message. It then chains the fire effect, the projectile, the defence animation and the damage
 * through local functions. Every step first calls CanContinue, which ends the action through
 * Finish if the battle manager was replaced, deactivated or unloaded, the story solo actor
 * changed, or the user or target became inactive. Finish runs the completion callback at most
 * once, and skips it when the starting battle is no longer bound.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

/// 技能_酸
public class Action_酸 : MonoBehaviour, I_Action
{
    public AudioClip atkAC;

    public AudioClip defAC;
    public GameObject fireAnimObj;
    public GameObject flyAnimObj;
    public GameObject defAnimObj;
    public DamageType damageType;
    /// <summary>
    /// Base chance handed to BuffUtil.kangsuanmianju in HandleDmg. The value it returns is compared
    /// against a uniform 0 to 1 roll.
    /// </summary>
    public float zhongsuanRate = 0.5f;

    void I_Action.Excute(BattleCommand bc, UnityAction onActionFinish)
    {
        BattleManager battle = BattleManager.GetInstance();
        Battler user = bc != null ? bc.user : null;
        // Captured at the start so that a later change of BattleParam.storySoloActorId during the
        // animations counts as the battle being unbound. A null or empty id here turns that check
        // off.
        string soloActorId = BattleParam.storySoloActorId;
        bool finished = false;
        (Battler, DamageInput) target = default;
        void Finish()
        {
            if (finished)
            {
                return;
            }
            finished = true;
            if (BattleActionStillBound() && onActionFinish != null)
            {
                onActionFinish();
            }
        }
        bool BattleActionStillBound()
        {
            return battle != null && BattleManager.GetInstance() == battle
                && battle.gameObject.activeInHierarchy && battle.gameObject.scene.isLoaded
                && (string.IsNullOrEmpty(soloActorId) || BattleParam.storySoloActorId == soloActorId);
        }
        bool CanContinue()
        {
            if (!finished && BattleActionStillBound() && user != null
                && target.Item1 != null && user.gameObject.activeInHierarchy && target.Item1.gameObject.activeInHierarchy)
            {
                return true;
            }
            Finish();
            return false;
        }

        if (!BattleActionStillBound() || user == null)
        {
            Finish();
            return;
        }
        List<Battler> list = battle.GetTargetListByRange(user, AttackRange.SingleEnemy);
        if (list == null || list.Count == 0)
        {
            Finish();
            return;
        }
        // The int overload of Random.Range excludes its upper bound, so every index from 0 to
        // Count-1 can be chosen; for example, Count 3 yields 0, 1 or 2.
        Battler randomTarget = list[Random.Range(0, list.Count)];
        if (randomTarget == null)
        {
            Finish();
            return;
        }
        // The DamageInput is built once here and reused by HandleDmg, so it always refers to the
        // target chosen before any animation.
        target = (randomTarget, new DamageInput(bc, randomTarget, this.damageType));
        if (!CanContinue())
        {
            return;
        }
        string fireposStr = "1";
        string msg = user.GetMsgAtk();
        // FireAnim is the panel callback, so the animation chain starts only when the panel
        // invokes it.
        BattleMsgPanel.GetInstance().Open(msg, true, FireAnim, false);
        void FireAnim()
        {
            if (!CanContinue())
            {
                return;
            }
            GameObject fireObj = Object.Instantiate(fireAnimObj);
            // Effects are moved into the battle's scene so they belong to it and not to whichever
            // scene happens to be active.
            SceneManager.MoveGameObjectToScene(fireObj, battle.gameObject.scene);
            fireObj.transform.position = user.GetFirePos(fireposStr);
            user.PlaySE(this.atkAC);
            fireObj.GetComponent<I_Anim>().AnimStart(() => {
                FlyAnim(fireObj);
            });
        }
        void FlyAnim(GameObject fireObj)
        {
            // The muzzle effect is removed before the CanContinue check, so it is cleaned up even
            // when the chain stops here.
            if (fireObj != null)
            {
                static void DespawnMuzzle(GameObject effect)
                {
                    if (effect == null)
                    {
                        return;
                    }
                    effect.SetActive(false);
                    Object.Destroy(effect);
                }

                DespawnMuzzle(fireObj);
            }
            if (!CanContinue())
            {
                return;
            }
            GameObject flyobj = Object.Instantiate(flyAnimObj);
            SceneManager.MoveGameObjectToScene(flyobj, battle.gameObject.scene);
            flyobj.GetComponent<AnimMoveChangeSprite>().Init(user.GetFirePos(fireposStr),
                target.Item1.GetDefAnimPos(false), 3f);
            flyobj.GetComponent<I_Anim>().AnimStart(() => {
                // The null check covers a projectile that was already destroyed before its
                // animation reported back.
                if (flyobj != null)
                {
                    flyobj.SetActive(false);
                    Object.Destroy(flyobj);
                }
                HandleDmgAnim();
            });
        }
        void HandleDmgAnim()
        {
            if (!CanContinue())
            {
                return;
            }
            user.PlaySE(this.defAC);
            // HandleDmg is the callback here, so damage is applied only after the defence
            // animation ends.
            ActionUtil.HandleDefAnim(target.Item1, this.defAnimObj, true, HandleDmg);
        }
        void HandleDmg()
        {
            if (!CanContinue())
            {
                return;
            }
            DamageInput damageInput = target.Item2;
            // The damage callback may roll the extra effect, and then always calls Finish. Finish
            // ignores repeat calls, so this is harmless even if CanContinue already finished the
            // action.
            battle.ApplyDamageCommon(damageInput, delegate()
            {
                if (CanContinue() && !damageInput.isMiss)
                {
                    // Example: if kangsuanmianju returns 0.5, a roll of 0.3 triggers AddZhongsuan
                    // and a roll of 0.7 does not.
                    float num = BuffUtil.kangsuanmianju(damageInput.defer, zhongsuanRate);
                    if (Random.Range(0f, 1f) < num)
                    {
                        damageInput.defer.AddZhongsuan();
                    }
                }
                Finish();
            }, false);
        }
    }
}
