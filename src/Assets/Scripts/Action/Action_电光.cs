/*
 * Ammo-driven attack built on BaseAtkAction. Excute refuses to fire when the command has no item
 * or the item's num is zero; in that case it shows a message and then finishes. Otherwise it
 * adjusts the shot count with ActionUtil.FixOriginTimesByAmmoNum and hands control to OnExcute,
 * with a callback that records the tank fire position. The overrides spawn a fire effect at that
 * position, a projectile for each target, and a defence effect. Each effect is destroyed before
 * its callback continues the base chain.
 */
using UnityEngine;
using UnityEngine.Events;

/// 技能_电光
public class Action_电光 : BaseAtkAction, I_Action
{
    public GameObject fireAnimObj;
    public GameObject flyAnimObj;
    public GameObject defAnimObj;
    /// <summary>
    /// Counts projectiles since the last Excute. Only the first projectile spawned keeps its sprite
    /// visible; later ones fly with the renderer disabled.
    /// </summary>
    private int flyIndex = 0;

    public void Excute(BattleCommand bc, UnityAction onActionFinish)
    {
        flyIndex = 0;
        if (bc.itemInstance == null || bc.itemInstance.num == 0)
        {
            BattleMsgPanel.GetInstance().Open(string.Format("{0}没有弹药", bc.user.battlerName), true, () =>
            {
                onActionFinish();
            }, false);
            return;
        }
        ActionUtil.FixOriginTimesByAmmoNum(bc);
        OnExcute(bc, onActionFinish, () =>
        {
            this.firepos = bc.GetTankFirePos();
        });
    }

    public override void HandleFireAnim(UnityAction onfinish)
    {
        GameObject newobj = Object.Instantiate(fireAnimObj);
        newobj.transform.localPosition = this.firepos + bc.user.transform.position;
        newobj.GetComponent<I_Anim>().AnimStart(() =>
        {
            newobj.SetActive(false);
            Object.Destroy(newobj);
            onfinish();
        });
    }

    public override void HandleFlyAnim(Battler target, UnityAction onfinish)
    {
        GameObject flyobj = Object.Instantiate(flyAnimObj);
        flyobj.GetComponent<SpriteRenderer>().enabled = this.flyIndex == 0;
        this.flyIndex++;

        // Projectiles start one unit to the left of the fire point, which sits relative to the
        // user's position.
        Vector3 offsetpos = Vector3.left;
        flyobj.GetComponent<AnimMove>().Init(offsetpos + this.firepos + bc.user.transform.position, target.GetDefAnimPos(true), 2.5f);
        flyobj.GetComponent<I_Anim>().AnimStart(() =>
        {
            flyobj.SetActive(false);
            Object.Destroy(flyobj);
            onfinish();
        });
    }


    public override void HandleDefAnim(Battler target, DamageInput damageInput, UnityAction onfinish)
    {
        ActionUtil.HandleDefAnim(target, this.defAnimObj, true, () =>
        {
            onfinish();
        });
    }

}
