/*
 * A gun attack on BaseAtkAction. firepos comes from the first child of the user's holdWeapon. The
 * fire effect spawns at firepos, and a projectile flies from there to the target at speed 4. The
 * defence step plays no animation; it swaps sounds and hands control straight back.
 */
using UnityEngine;
using UnityEngine.Events;

public class Action_声纳枪 : BaseAtkAction, I_Action
{
    /// <summary>
    /// This clip plays on the target side when the projectile lands.
    /// </summary>
    public AudioClip defAC2;
    public void Excute(BattleCommand bc, UnityAction onActionFinish)
    {
        OnExcute(bc, onActionFinish, () =>
        {
            firepos = bc.user.transform.Find("holdWeapon").GetChild(0).position;
        });
    }

    public override void HandleFireAnim(UnityAction onfinish)
    {
        {
            var newobj = UnityEngine.Object.Instantiate(bwc.fireFly);
            newobj.transform.position = firepos;
            newobj.GetComponent<I_Anim>().AnimStart(() =>
            {
                newobj.SetActive(false);
                UnityEngine.Object.Destroy(newobj);
                onfinish();
            });
        }
    }

    public override void HandleFlyAnim(Battler target, UnityAction onfinish)
    {
        {
            var flyobj = UnityEngine.Object.Instantiate(bwc.fireFly2);
            flyobj.GetComponent<AnimMove>().Init(firepos, target.GetDefAnimPos(false), 4f);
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
        // The user's current sound is stopped before defAC2 plays. The clip goes on bc.targets[0],
        // not on the target argument, and onfinish runs immediately without waiting for it.
        bc.user.StopSE();
        bc.targets[0].PlaySE(defAC2);
        onfinish();
    }
}
