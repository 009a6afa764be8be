/*
 * A weapon attack that runs through BaseAtkAction.OnExcute. The callback sets firepos from the
 * first child of the user's holdWeapon transform. The overridden hooks then send a projectile from
 * firepos to the target and play the defence animation. On a hit, the defence step also applies a
 * bingdong buff whose strength is the dealt damage.
 */
using UnityEngine.Events;

public class Action_冷气枪 : BaseAtkAction, I_Action
{
    /// <summary>
    /// The field is static, so every instance tags the buff with the same animation name.
    /// </summary>
    private static string animId = "Anim_bingdongBUFF";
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
            // The projectile starts where the setup callback placed firepos and moves toward the
            // target's defence point at speed 3.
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
        ActionUtil.HandleDefAnim(target, bwc.defAnim, true, () =>
        {
            if (!damageInput.isMiss)
            {
                // The buff lasts 2 and takes damageInput.damage. The returned buff is only changed
                // when AddBuff returns non-null, and the Find check skips creating the animation
                // object if the target already has a child with that name.
                var oldBuff = damageInput.defer.AddBuff(BuffID.bingdong, 2, damageInput.damage);
                if (oldBuff != null)
                {
                    oldBuff.animId = animId;
                    if (target.transform.Find(animId) == null)
                    {
                        ActionUtil.CreateBuffAnimObj(target, animId);
                    }
                }
            }
            // onfinish runs whether the hit missed or not, so the attack sequence always
            // continues.
            onfinish();
        });
    }
}
