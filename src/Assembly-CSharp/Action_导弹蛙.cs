/*
 * A missile attack on one random battler from the SingleEnemy range. atkFix is the enemy attack
 * scaled by damageRate and truncated to an int. When tiedanLimit is on and the user has a
 * zhongtiedan entry, the turn ends after two messages and a short wait. Otherwise a DamageInput is
 * built and, after the attack message, sendAnimAction runs. sendAnimAction plays the fire effect
 * at the user, launches the missile to the target, then plays the defence animation and damage
 * before onActionFinish.
 */
using UnityEngine;
using UnityEngine.Events;

public class Action_导弹蛙 : MonoBehaviour, I_Action
{
    public GameObject fireAnimObj;
    public GameObject flyAnimObj;
    public GameObject defAnimObj;
    public AudioClip atkAC;
    public float damageRate = 3f;
    public DamageType damageType;
    public bool tiedanLimit;
    public string fireposStr = "2";
    public void Excute(BattleCommand bc, UnityAction onActionFinish)
    {
        // The cast truncates the scaled value. For example, an attack of 7 with damageRate 1.5
        // gives 10.5, which becomes 10.
        bc.atkFix = (int)(bc.user.GetEnemyAtk() * damageRate);
        var targetList = BattleManager.GetInstance().GetTargetListByRange(bc.user, AttackRange.SingleEnemy);
        var target = targetList[Random.Range(0, targetList.Count)];
        // The lambda captures this variable rather than its value. damageInput is assigned further
        // down before sendAnimAction can run, and it stays null on the blocked path, which never
        // calls the lambda.
        DamageInput damageInput = null;
        System.Action sendAnimAction = () =>
        {
            bc.user.PlaySE(atkAC);
            var newobj = Object.Instantiate(fireAnimObj);
            // The fire effect is rotated 180 degrees on Y and parented to the user, so it sits at
            // the fire point on the user.
            newobj.transform.rotation = Quaternion.Euler(0, 180f, 0);
            newobj.transform.SetParent(bc.user.transform);
            newobj.transform.position = bc.user.GetFirePos(fireposStr);
            newobj.GetComponent<I_Anim>().AnimStart(() =>
            {
                var flyobj = Object.Instantiate(flyAnimObj);
                // The missile starts from the same fire point and heads for the target's defence
                // point with true passed to GetDefAnimPos, at speed 3.
                flyobj.GetComponent<Anim导弹蛙>().Init(bc.user.GetFirePos(fireposStr), target.GetDefAnimPos(true), 3f);
                flyobj.GetComponent<I_Anim>().AnimStart(() =>
                {
                    flyobj.SetActive(false);
                    UnityEngine.Object.Destroy(flyobj);
                    ActionUtil.HandleDefAnim(target, defAnimObj, true, () =>
                    {
                        BattleManager.GetInstance().ApplyDamageCommon(damageInput, () =>
                        {
                            onActionFinish();
                        });
                    });
                });
                // The fire effect is hidden and destroyed right after the missile starts, not when
                // the missile lands.
                newobj.SetActive(false);
                UnityEngine.Object.Destroy(newobj);
            });
        };
        var msg = bc.user.GetMsgAtk();
        // The block applies only when tiedanLimit is set and GetBuffNum returns non-null for
        // zhongtiedan. In that case no damage is dealt and onActionFinish is called after a 0.2
        // second wait.
        if(tiedanLimit && bc.user.GetBuffNum(BuffID.zhongtiedan) != null)
        {
            BattleMsgPanel.GetInstance().Open(msg, true, ()=>{
                 BattleMsgPanel.GetInstance().Open("装备破坏，无法攻击！", false, () =>
            {
                BattleManager.GetInstance().WaitCommon(0.2f, () =>
                {
                    onActionFinish();
                });
            });
            });
            return;
        }
        // The DamageInput is created only on the path that attacks, after the block check.
        damageInput = new DamageInput(bc, target, damageType);
        BattleMsgPanel.GetInstance().Open(msg, true, () =>
        {
           sendAnimAction();
        });
    }
}
