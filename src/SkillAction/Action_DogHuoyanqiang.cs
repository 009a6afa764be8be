/*
 * Runs a held-weapon flame attack. After the hit animation, a defender that was not missed gets a
 * burn buff with the dealt damage passed as its value, and the burn visual is attached to the
 * target once.
 */
using UnityEngine;
using UnityEngine.Events;

public class Action_DogHuoyanqiang : BaseAtkAction, I_Action
{
    /// <summary>
    /// Name of the child object used as the burn visual, also stored on the buff so the two match.
    /// </summary>
    static string animId = "Anim_ranshaoBUFF";

    public void Excute(BattleCommand bc, UnityAction onActionFinish)
    {
        OnExcute(bc, onActionFinish, () => {
            firepos = bc.user.transform.Find("holdWeapon").GetChild(0).position;
        });
    }

    public override void HandleFireAnim(UnityAction onfinish)
    {
        GameObject newobj = Instantiate(bwc.fireFly);
        newobj.transform.position = firepos;
        newobj.GetComponent<I_Anim>().AnimStart(() => {
            newobj.SetActive(false);
            Destroy(newobj);
            onfinish.Invoke();
        });
    }

    public override void HandleDefAnim(Battler target, DamageInput damageInput, UnityAction onfinish)
    {
        ActionUtil.HandleDefAnim(target, bwc.defAnim, true, () => {
            if (!damageInput.isMiss)
            {
                // Example: 35 damage calls AddBuff with 2 and 35. AddBuff can return null, and
                // then neither the animation id nor the visual is set.
                BuffInstance bi = damageInput.defer.AddBuff(BuffID.ranshao, 2, damageInput.damage);
                if (bi != null)
                {
                    bi.animId = animId;
                    // Looking up the child by name stops a second visual from being created when
                    // the target is already burning.
                    if (target.transform.Find(animId) == null)
                    {
                        ActionUtil.CreateBuffAnimObj(target, animId);
                    }
                }
            }

            onfinish.Invoke();
        }, false); 
    }

}
