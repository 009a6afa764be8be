/*
 * Runs a held-weapon attack. Its flight sends the weapon's fireFly prefab from the weapon's first
 * child to the target, and its hit plays the weapon's defAnim. Both stages hand control back
 * through onfinish when their animation completes.
 */
using UnityEngine;
using UnityEngine.Events;

public class Action_DogDangong : BaseAtkAction, I_Action
{
    public void Excute(BattleCommand bc, UnityAction onActionFinish)
    {
        OnExcute(bc, onActionFinish, () => {
            firepos = bc.user.transform.Find("holdWeapon").GetChild(0).position;
        });
    }

    public override void HandleFlyAnim(Battler target, UnityAction onfinish)
    {
        GameObject flyobj = Instantiate(bwc.fireFly);
        // firepos is already a world position, so it is used as the start point directly.
        flyobj.GetComponent<AnimMove>().Init(firepos, target.GetDefAnimPos(false), 3);
        flyobj.GetComponent<I_Anim>().AnimStart(() => {
            flyobj.SetActive(false);
            Destroy(flyobj);
            onfinish.Invoke();
        });
    }

    public override void HandleDefAnim(Battler target, DamageInput damageInput, UnityAction onfinish)
    {
        ActionUtil.HandleDefAnim(target, bwc.defAnim, true, () => {
            onfinish.Invoke();
        });
    }
}
