/*
 * Runs a ranged attack from the held weapon: the shared flow drives the timing, each flight sends
 * the weapon's fireFly prefab from the weapon's first child to the target, and the hit plays the
 * weapon's defAnim.
 */
using UnityEngine;
using UnityEngine.Events;

public class Action_Dangong : BaseAtkAction, I_Action
{
    public void Excute(BattleCommand bc, UnityAction onActionFinish)
    {
        OnExcute(bc, onActionFinish, () => {
            firepos = bc.user.transform.Find("holdWeapon").GetChild(0).position;
        });
    }

    public override void HandleFlyAnim(Battler target, UnityAction onfinish)
    {
        GameObject newobj = Instantiate(bwc.fireFly);
        newobj.GetComponent<AnimMove>().Init(firepos, target.GetDefAnimPos(false), 3);
        // The flight stage hands control back only after the projectile object is destroyed.
        newobj.GetComponent<I_Anim>().AnimStart(() => {
            newobj.SetActive(false);
            Destroy(newobj);
            onfinish.Invoke();
        });
    }

    public override void HandleDefAnim(Battler target, DamageInput damageInput, UnityAction onfinish)
    {
        ActionUtil.HandleDefAnim(target, bwc.defAnim, false, () => {
            onfinish.Invoke();
        });
    }
}
