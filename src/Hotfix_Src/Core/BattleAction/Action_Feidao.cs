/*
 * Throws a weapon through the shared BaseAtkAction attack flow. The user takes posture 2, and the
 * fire position is read from the first child of holdWeapon. Each projectile moves to its target,
 * and the defense step puts the posture back to 0 and plays defdefAnim.
 */
using UnityEngine;
using UnityEngine.Events;

public class Action_Feidao : BaseAtkAction, I_Action
{
    public GameObject defdefAnim;
    public AudioClip defdefAC;
    public void Excute(BattleCommand bc, UnityAction onActionFinish)
    {
        bc.user.SetBattlePosture(2);
        OnExcute(bc, onActionFinish, () => {
            // Needs a holdWeapon child that has at least one child of its own.
            firepos = bc.user.transform.Find("holdWeapon").GetChild(0).position;
        });
    }
    /// <summary>
    /// Staggers projectiles by 0.4 seconds each: index 0 starts at once and index 2 after 0.8
    /// seconds.
    /// </summary>
    public override float GetWaitTime(int i)
    {
        return 0.4f * i;
    }
    public override void HandleFlyAnim(Battler target, UnityAction onfinish)
    {
        var newobj = Instantiate(bwc.fireFly);
        newobj.GetComponent<AnimMove>().Init(firepos, target.GetDefAnimPos(false), 3);
        newobj.GetComponent<I_Anim>().AnimStart(()=>{
            newobj.SetActive(false);
            Destroy(newobj);
            onfinish.Invoke();
        });
    }
    public override void HandleDefAnim(Battler target, DamageInput damageInput, UnityAction onfinish)
    {
        bc.user.SetBattlePosture(0);
        target.PlaySE(defdefAC);
        ActionUtil.HandleDefAnim(target, defdefAnim, false, () => {
            onfinish.Invoke();
        });
    }
}
