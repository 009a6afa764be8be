/*
 * A beam attack on one random battler from the SingleEnemy range. atkFix is the enemy attack times
 * damageRate, truncated to an int, and the DamageInput is built before any message appears. After
 * the attack message, sendAnimAction spawns the fire effect at the user's fire point. That effect
 * launches the beam toward the target. When the beam lands, the hit sound, defence animation and
 * damage follow, and onActionFinish runs last.
 */
using UnityEngine;
using UnityEngine.Events;

public class Action_激光虫 : MonoBehaviour, I_Action
{
    public GameObject fireAnimObj;
    public GameObject flyAnimObj;
    public GameObject defAnimObj;
    public AudioClip atkAC;
    public float damageRate = 1f;
    public DamageType damageType;
    public bool tiedanLimit;
    public AudioClip defAC;
    public string fireposStr = "1";
    public void Excute(BattleCommand bc, UnityAction onActionFinish)
    {
        // The int cast drops the fraction. For example, an attack of 9 with damageRate 1.5 gives
        // 13.5, which becomes 13.
        bc.atkFix = (int)(bc.user.GetEnemyAtk() * damageRate);
        var targetList = BattleManager.GetInstance().GetTargetListByRange(bc.user, AttackRange.SingleEnemy);
        var target = targetList[Random.Range(0, targetList.Count)];
        var msg = bc.user.GetMsgAtk();
        // atkFix is already set here, so the DamageInput sees the scaled attack.
        DamageInput damageInput = new DamageInput(bc, target, damageType);
        System.Action sendAnimAction = () =>
        {
            bc.user.PlaySE(atkAC);
            var newobj = Object.Instantiate(fireAnimObj);
            newobj.transform.rotation = Quaternion.Euler(0, 180f, 0);
            // The first AnimStart supplies the callback that launches the beam, and it is made
            // before the effect is parented or positioned.
            newobj.GetComponent<I_Anim>().AnimStart(() =>
            {
                var flyobj = UnityEngine.Object.Instantiate(flyAnimObj);
                // The beam goes from the fire point to the target's defence point, passing true to
                // GetDefAnimPos, at speed 3.
                flyobj.GetComponent<AnimMove>().Init(bc.user.GetFirePos(fireposStr), target.GetDefAnimPos(true), 3f);
                flyobj.GetComponent<I_Anim>().AnimStart(() =>
                {
                    flyobj.SetActive(false);
                    UnityEngine.Object.Destroy(flyobj);
                    bc.user.PlaySE(defAC);
                    // Defence uses false here, and damage waits for its callback.
                    ActionUtil.HandleDefAnim(target, defAnimObj, false, () =>
                    {
                        BattleManager.GetInstance().ApplyDamageCommon(damageInput, () =>
                        {
                            onActionFinish();
                        });
                    });
                });
            });
            // Parenting and placement at the fire point happen after the first AnimStart. A second
            // AnimStart then supplies the callback that hides and destroys the effect.
            newobj.transform.SetParent(bc.user.transform);
            newobj.transform.position = bc.user.GetFirePos(fireposStr);
            newobj.GetComponent<I_Anim>().AnimStart(() =>
            {
                newobj.SetActive(false);
                UnityEngine.Object.Destroy(newobj);
            });
        };
        BattleMsgPanel.GetInstance().Open(msg, true, () =>
        {
            sendAnimAction();
        });
    }
}
