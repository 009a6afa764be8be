/*
 * Runs a weapon attack that takes its muzzle point from the first child of the user's holdWeapon
 * and plays three stages from the weapon's prefabs: a muzzle effect at that point, a fireFly2
 * projectile moved by AnimMoveChangeSprite to the target's hit point, and the defAnim hit effect.
 * Each stage reports completion only after its own object has been destroyed.
 */
using UnityEngine;
using UnityEngine.Events;

public class Action_DogAtm : BaseAtkAction, I_Action
{
    public void Excute(BattleCommand bc, UnityAction onActionFinish)
    {
        OnExcute(bc, onActionFinish, () => {
            firepos = bc.user.transform.Find("holdWeapon").GetChild(0).position;
        });
    }

    public override void HandleFireAnim(UnityAction onfinish)
    {
        GameObject newobj = Instantiate(bwc.fireFly);
        // The instance has no parent, so localPosition is a world position, and firepos is already
        // in world space here.
        newobj.transform.localPosition = firepos;
        newobj.GetComponent<I_Anim>().AnimStart(() => {
            newobj.SetActive(false);
            Destroy(newobj);
            onfinish.Invoke();
        });
    }

    public override void HandleFlyAnim(Battler target, UnityAction onfinish)
    {
        GameObject flyobj = Instantiate(bwc.fireFly2);
        // Unlike the tank actions, no user position is added, because firepos comes from the
        // weapon's world position.
        flyobj.GetComponent<AnimMoveChangeSprite>().Init(
            firepos,
            target.GetDefAnimPos(true),
            2.5f);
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
