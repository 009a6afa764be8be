/*
 * Runs a held-weapon cannon attack. The fire stage plays a recoil effect that nudges the user 0.2
 * along x and back, the flight sends fireFly2 to the target's hit point, and the hit plays
 * defAnim. firepos is already a world position, so, unlike the tank cannon, no user position is
 * added.
 */
using UnityEngine;
using UnityEngine.Events;

public class Action_DogPao : BaseAtkAction, I_Action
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
        // The second callback resets the offset and ends the fire stage, so the flight waits for
        // the recoil rather than for the effect object to be destroyed.
        newobj.GetComponent<AnimZhupao>().Init(() => {
            bc.user.Offset(new Vector3(0.2f, 0, 0));
        }, () => {
            bc.user.Offset(new Vector3(0, 0, 0));
            onfinish.Invoke();
        });
        newobj.transform.localPosition = firepos;
        // The effect cleans itself up separately, and its end does not drive the sequence.
        newobj.GetComponent<I_Anim>().AnimStart(() => {
            newobj.SetActive(false);
            Destroy(newobj);
        });
    }

    public override void HandleFlyAnim(Battler target, UnityAction onfinish)
    {
        GameObject flyobj = Instantiate(bwc.fireFly2);
        flyobj.GetComponent<AnimMove>().Init(firepos, target.GetDefAnimPos(true), 3);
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
