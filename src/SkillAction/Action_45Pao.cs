/*
 * Fires a tank cannon shell: it checks for ammo, runs the shared attack flow, then plays the
 * muzzle, flight and hit stages in world space by adding the tank's position to the local firepos.
 * The fire and flight stages first offer the shot to WorldBossNuclearShot, and when TryFire or
 * TryTravel returns true that path runs the animation and calls onfinish, so the default prefab is
 * skipped. The hit stage passes its prefab through WorldBossRewards.HitEffect before playing it.
 */
using TorsaVia.WorldBoss;
using UnityEngine;
using UnityEngine.Events;

public class Action_45Pao : BaseAtkAction, I_Action
{
    public GameObject fireAnimObj;
    public GameObject flyAnimObj;
    public GameObject defAnimObj;

    public void Excute(BattleCommand bc, UnityAction onActionFinish)
    {
        // A null item or a zero count shows the no-ammo message and ends the action when it
        // closes, before any ammo fixing or animation.
        if (bc.itemInstance == null || bc.itemInstance.num == 0)
        {
            BattleMsgPanel.GetInstance().Open($"{bc.user.GetBattlerName()}没有弹药", true, () => {
                onActionFinish.Invoke();
            });
            return;
        }

        ActionUtil.FixOriginTimesByAmmoNum(bc);

        OnExcute(bc, onActionFinish, () => {
            firepos = bc.GetTankFirePos();
        });
    }

    public override void HandleFireAnim(UnityAction onfinish)
    {
        if (WorldBossNuclearShot.TryFire(bc, firepos + bc.user.transform.position, () => onfinish()))
            return;

        GameObject newobj = Instantiate(fireAnimObj);
        // The first callback shifts the user 0.2 along x and the second resets it and ends the
        // fire stage, so the flight starts when the recoil finishes rather than when the effect
        // object is destroyed.
        newobj.GetComponent<AnimZhupao>().Init(() => {
            bc.user.Offset(new Vector3(0.2f, 0, 0));
        }, () => {
            bc.user.Offset(new Vector3(0f, 0, 0));
            onfinish.Invoke();
        });
        // The instance has no parent, so its localPosition is a world position, and the tank's
        // position must be added to the local firepos.
        newobj.transform.localPosition = firepos + bc.user.transform.position;
        newobj.GetComponent<I_Anim>().AnimStart(() => {
            newobj.SetActive(false);
            Destroy(newobj);
        });
    }

    public override void HandleFlyAnim(Battler target, UnityAction onfinish)
    {
        if (WorldBossNuclearShot.TryTravel(bc, target, firepos + bc.user.transform.position,
                () => onfinish()))
            return;
        GameObject flyobj = Instantiate(flyAnimObj);
        flyobj.GetComponent<AnimMove>().Init(
            firepos + bc.user.transform.position,
            target.GetDefAnimPos(true),
            3);
        // The flight stage reports completion only after the shell object is destroyed.
        flyobj.GetComponent<I_Anim>().AnimStart(() => {
            flyobj.SetActive(false);
            Destroy(flyobj);
            onfinish.Invoke();
        });
    }

    public override void HandleDefAnim(Battler target, DamageInput damageInput, UnityAction onfinish)
    {
        var anim = WorldBossRewards.HitEffect(bc, defAnimObj);
        ActionUtil.HandleDefAnim(target, anim, 
            true, () => {
            onfinish.Invoke();
        });
    }
}
