/*
 * A cold attack on BaseAtkAction. firepos is taken from the first child of holdWeapon in the
 * OnExcute callback. A sprite-changing projectile flies from firepos to the target, followed by
 * bwc.defAnim with true. Unlike the cold-gun action, no buff is applied.
 */
using UnityEngine.Events;

public class Action_狗冷气 : BaseAtkAction, I_Action
{
    public void Excute(BattleCommand bc, UnityAction onActionFinish)
    {
        OnExcute(bc, onActionFinish, () =>
        {
            firepos = bc.user.transform.Find("holdWeapon").GetChild(0).position;
        });
    }

    public override void HandleFlyAnim(Battler target, UnityAction onfinish)
    {
        {
            var flyobj = UnityEngine.Object.Instantiate(bwc.fireFly2);
            // The projectile uses AnimMoveChangeSprite at speed 3 and aims at the target's defence
            // point, passing false to GetDefAnimPos.
            flyobj.GetComponent<AnimMoveChangeSprite>().Init(firepos, target.GetDefAnimPos(false), 3f);
            flyobj.GetComponent<I_Anim>().AnimStart(() =>
            {
                flyobj.SetActive(false);
                UnityEngine.Object.Destroy(flyobj);
                onfinish();
            });
        }
    }

    public override void HandleDefAnim(Battler target, DamageInput damageInput, UnityAction onfinish)
    {
        // The defence hook only plays the animation and continues; damage handling is left to
        // BaseAtkAction.
        ActionUtil.HandleDefAnim(target, bwc.defAnim, true, () =>
        {
            onfinish();
        });
    }
}
