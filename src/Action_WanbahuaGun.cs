/*
 * Fires a single shot at one randomly chosen enemy. After the attack message closes, a muzzle
 * animation is spawned and the defence animation plays alongside it. Only the end of the defence
 * animation resets the target's offset, applies the damage and reports the action finished. The
 * muzzle animation cleans itself up on its own and does not hold up the finish.
 */
using UnityEngine.Events;

public class Action_WanbahuaGun : UnityEngine.MonoBehaviour, I_Action {

    public UnityEngine.AudioClip atkAC;
    public string firePos = "1";
    public UnityEngine.GameObject fireAnimObj;
    public UnityEngine.GameObject defAnimObj;
    public DamageType damageType;

    void I_Action.Excute(BattleCommand bc, UnityAction onActionFinish) {
        var targetList = BattleManager.GetInstance().GetTargetListByRange(bc.user, AttackRange.SingleEnemy);
        // Random.Range with int bounds excludes the upper bound, so any index of the list can be
        // chosen.
        var target = targetList[UnityEngine.Random.Range(0, targetList.Count)];

        // The damage input is built once, before the message is shown, and reused inside the
        // nested callbacks.
        var damageInput = new DamageInput(bc, target, damageType);

        bc.user.PlaySE(atkAC);
        string text = bc.user.GetMsgAtk();

        BattleMsgPanel.GetInstance().Open(text, true, () => {
            var fireobj = UnityEngine.Object.Instantiate(fireAnimObj);
            fireobj.transform.position = bc.user.GetFirePos(firePos);
            fireobj.transform.rotation = UnityEngine.Quaternion.Euler(0, 180, 0);

            // Nudges the target 0.1 along x as a hit shake; the defence callback below sets the
            // offset back to zero before damage is applied.
            target.Offset(new UnityEngine.Vector3(0.1f, 0, 0));
            fireobj.GetComponent<I_Anim>().AnimStart(() => {
                fireobj.SetActive(false);
                UnityEngine.Object.Destroy(fireobj);
            });

            ActionUtil.HandleDefAnim(target, defAnimObj, false, () => {
                target.Offset(new UnityEngine.Vector3(0f, 0, 0));

                DamageInput di = damageInput;

                BattleManager.GetInstance().ApplyDamageCommon(di, () => {
                    onActionFinish();
                }, false);
            });
        });

    }
}
