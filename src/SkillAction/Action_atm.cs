/*
 * Runs a tank attack that checks for ammo, fixes the hit count through ActionUtil, and plays
 * muzzle, flight and hit animations in world space from the tank's fire position. During the
 * flight, when ApprovedVehicleVisual finds a visual for this command and allows a rear launch, the
 * projectile rises from the rear along that visual's launch direction. Each stage completes only
 * when its animation object is destroyed.
 */
using TorsaVia.WorldBoss;
using UnityEngine;
using UnityEngine.Events;

public class Action_atm : BaseAtkAction, I_Action
{
    public GameObject fireAnimObj;
    public GameObject flyAnimObj;
    public GameObject defAnimObj;

    public void Excute(BattleCommand bc, UnityAction onActionFinish)
    {
        // A missing or empty ammo item shows the no-ammo message and then finishes, with no
        // animation.
        if (bc.itemInstance == null || bc.itemInstance.num == 0)
        {
            BattleMsgPanel.GetInstance().Open($"{bc.user.battlerName}没有弹药", true, () => {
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
        GameObject newobj = Instantiate(fireAnimObj);
        // firepos is local to the tank, so the user's position is added to it, and the unparented
        // instance treats localPosition as a world position.
        newobj.transform.localPosition = firepos + bc.user.transform.position;
        newobj.GetComponent<I_Anim>().AnimStart(() => {
            newobj.SetActive(false);
            Destroy(newobj);
            onfinish.Invoke();
        });
    }

    public override void HandleFlyAnim(Battler target, UnityAction onfinish)
    {
        GameObject flyobj = Instantiate(flyAnimObj);
        AnimMoveChangeSprite mov = flyobj.GetComponent<AnimMoveChangeSprite>();
        mov.Init(
            firepos + bc.user.transform.position,
            target.GetDefAnimPos(true),
            2.5f);
        // Both checks must pass: av supplies the direction, and TryCrimsonRearLaunch supplies the
        // lx value given to RiseFromRear.
        ApprovedVehicleVisual av = ApprovedVehicleVisual.CrimsonBayFor(bc);
        if (av != null && ApprovedVehicleVisual.TryCrimsonRearLaunch(bc, out float lx, out float ux))
            mov.RiseFromRear(lx, av.CrimsonLaunchDirection);
        flyobj.GetComponent<I_Anim>().AnimStart(() => {
            flyobj.SetActive(false);
            Destroy(flyobj);
            onfinish.Invoke();
        });
    }

    public override void HandleDefAnim(Battler target, DamageInput damageInput, UnityAction onfinish)
    {
        ActionUtil.HandleDefAnim(target, defAnimObj, 
            true, () => {
            onfinish.Invoke();
        });
    }
}
