/*
 * Weapon attack on BaseAtkAction that takes its muzzle position from holdWeapon's first child and
 * plays bwc.fireFly there. On each hit it adds a ranshao burn buff. HandleFlyAnim is not
 * overridden in this class.
 */
using UnityEngine;
using UnityEngine.Events;
public class Action_huoyanqiang : BaseAtkAction, I_Action
{
    public void Excute(BattleCommand bc, UnityAction onActionFinish)
    {
        OnExcute(bc, onActionFinish, () =>
        {
            firepos = bc.user.transform.Find("holdWeapon").GetChild(0).position;
        }
        );
    }
    public override void HandleFireAnim(UnityAction onfinish)
    {
        //生成子弹
        GameObject newobj = MonoBehaviour.Instantiate(bwc.fireFly);
        newobj.transform.position = firepos;
        var animInterface = newobj.GetComponent<I_Anim>();
        // Here onfinish waits for the fire animation to end, unlike Huoqiang, which continues from
        // the AnimZhupao callback.
        animInterface.AnimStart(() =>
        {
            newobj.SetActive(false);
            GameObject.Destroy(newobj);
            onfinish.Invoke();
        });
    }


    public override void HandleDefAnim(Battler target, DamageInput damageInput, UnityAction onfinish)
    {
        var animpf = base.bwc.defAnim;
        ActionUtil.HandleDefAnim(target, animpf, true, () =>
        {
            // A miss adds no burn. A hit adds ranshao with 2 and the damage value. The shared
            // animation object is created only if the target has no child of that name.
            if (!damageInput.isMiss)
            {
                var buffins = damageInput.defer.AddBuff(BuffID.ranshao, 2, damageInput.damage);
                if (buffins != null)
                {
                    buffins.animId = animId;
                    if (target.transform.Find(animId) == null)
                    {
                        ActionUtil.CreateBuffAnimObj(target, animId);
                    }
                }
            }
            onfinish.Invoke();
        }, false);
    }

    static string animId = "Anim_ranshaoBUFF";
}
