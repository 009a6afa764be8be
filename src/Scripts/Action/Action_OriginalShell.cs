/*
 * After the inherited defence animation, a hit adds bingdong when statusBuff is "bingdong" and
 * ranshao otherwise, with the dealt damage as its value, then calls finish.
 */
using UnityEngine;
using UnityEngine.Events;
using YooAsset;

public class Action_OriginalShell : Action_liudan
{
    public string statusBuff;

    public override void HandleDefAnim(Battler target, DamageInput damage, UnityAction finish)
    {
        base.HandleDefAnim(target, damage, () => {
            if(!damage.isMiss)
            {
                target.AddBuff(statusBuff=="bingdong"?BuffID.bingdong:BuffID.ranshao,2,damage.damage);
            }
            finish();
        });
    }
}
