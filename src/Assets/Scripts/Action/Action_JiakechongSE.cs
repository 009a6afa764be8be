/*
 * Enemy attack that first sets the command's atkFix to the user's attack times damageRate. If
 * tiedanLimit is on and zhongtiedan is present, it only reports the block. In that case, a 60%
 * roll swaps zhongtiedan for tiedanFlag. Otherwise it fires one projectile at a random single
 * enemy and applies the damage. After a shot the same command may be put at the front of the queue
 * again, using jiakechong's turnLeft as a counter, so one turn can chain several shots.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Action_JiakechongSE : MonoBehaviour, I_Action
{
    public GameObject fireAnimObj;
    public GameObject flyAnimObj;

    public GameObject defAnimObj;
    public AudioClip atkAC;
    /// <summary>
    /// Multiplies GetEnemyAtk; with the default 3 and an attack of 40, atkFix becomes 120, and the
    /// int cast drops any fraction.
    /// </summary>
    public float damageRate = 3f;
    public DamageType damageType;
    /// <summary>
    /// When true, a present zhongtiedan buff turns the action into a blocked turn with no damage.
    /// </summary>
    public bool tiedanLimit;
    public void Excute(BattleCommand bc, UnityAction onActionFinish)
    {
        bc.atkFix = (int)(bc.user.GetEnemyAtk() * damageRate);
        string content = bc.user.GetMsgAtk();
        if (tiedanLimit && bc.user.GetBuffNum(BuffID.zhongtiedan) != null)
        {
            BattleMsgPanel.GetInstance().Open(content, true, () =>
            {
                BattleMsgPanel.GetInstance().Open("装备破坏，无法攻击！", false, () =>
                {
                    // On a 60% roll zhongtiedan is removed and tiedanFlag added with 5 and 5;
                    // otherwise the block stays for later turns.
                    if (Random.Range(0.0f, 1.0f) < 0.6f)
                    {
                        bc.user.RemoveBuff(BuffID.zhongtiedan);
                        bc.user.AddBuff(BuffID.tiedanFlag, 5, 5);
                        BattleMsgPanel.GetInstance().Open("装备已被修复，当心！", false, () =>
                        {
                            BattleManager.GetInstance().WaitCommon(0.2f, () =>
                            {
                                onActionFinish.Invoke();
                            });
                        });
                    }
                    else
                    {
                        BattleManager.GetInstance().WaitCommon(0.2f, () =>
                        {
                            onActionFinish.Invoke();
                        });
                    }
                });
            });
        }
        else
        {
            HandleCommon2(content, bc, onActionFinish);
        }
    }

    void HandleCommon2(string content, BattleCommand bc, UnityAction onActionFinish)
    {
        BattleMsgPanel.GetInstance().Open(content, true, () =>
        {
            HandleCommon(bc, () =>
            {
                var buff = bc.user.GetBuffNum(BuffID.jiakechong);
                // Above 1, one turn is spent and the command is requeued first with no roll. At 1
                // or below, requeueing needs a 50% roll and turnLeft is left as is. turnLeft 3
                // gives sure repeats at 3 and 2, then a coin flip at each later shot.
                if (buff.turnLeft <= 1)
                {
                    if (Random.Range(0.0f, 1.0f) < 0.5f)
                    {
                        BattleManager.GetInstance().OnAddBattleCommandToFirst(bc.user, bc);
                    }
                }
                else
                {
                    buff.turnLeft--;
                    BattleManager.GetInstance().OnAddBattleCommandToFirst(bc.user, bc);
                }
                // The requeue happens before onActionFinish, so the command is already first in
                // line when the finish callback runs.
                onActionFinish.Invoke();
            });
        });
    }

    void HandleCommon(BattleCommand bc, UnityAction onActionFinish)
    {
        //执行FireFly
        //目标选择逻辑，选择一个随机目标
        List<Battler> postarget = BattleManager.GetInstance().GetTargetListByRange(bc.user, AttackRange.SingleEnemy);
        // The int overload of Random.Range excludes its maximum, so the index runs from 0 to
        // Count-1.
        Battler posBattler = postarget[Random.Range(0, postarget.Count)];
        (Battler, DamageInput) target = (posBattler, new DamageInput(bc, posBattler, damageType));
        bc.user.PlaySE(atkAC);
        GameObject newobj = MonoBehaviour.Instantiate(fireAnimObj);
        newobj.transform.rotation = Quaternion.Euler(0, 180, 0);
        newobj.transform.SetParent(bc.user.transform);
        // Int Random.Range(1,5) yields 1 to 4, picking one of four named fire points; the same
        // point is used for the muzzle and the fly start.
        int firepos = Random.Range(1, 5);
        newobj.transform.position = bc.user.GetFirePos(firepos + "");
        var animInterface = newobj.GetComponent<I_Anim>();
        animInterface.AnimStart(() =>
        {
            GameObject flyobj = MonoBehaviour.Instantiate(flyAnimObj);
            AnimTuolu animmove = flyobj.GetComponent<AnimTuolu>();
            animmove.Init(bc.user.GetFirePos(firepos + ""), target.Item1.GetDefAnimPos(true), 3f);
            var animInterface = flyobj.GetComponent<I_Anim>();
            animInterface.AnimStart(() =>
            {
                flyobj.SetActive(false);
                GameObject.Destroy(flyobj);
                ActionUtil.HandleDefAnim(target.Item1, defAnimObj, true, () =>
                {
                    DamageInput damageInput = target.Item2;
                    BattleManager.GetInstance().ApplyDamageCommon(damageInput, () =>
                    {
                        onActionFinish.Invoke();
                    }, false);
                });
            });
            // The fly animation is only started in this callback, so the muzzle object is
            // destroyed just after the projectile sets off, not after it lands.
            newobj.SetActive(false);
            GameObject.Destroy(newobj);
        });
    }


}
