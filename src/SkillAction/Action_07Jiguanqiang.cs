/*
 * Runs a tank weapon attack through the shared OnExcute flow, then plays one muzzle effect at the
 * tank's fire position and a hit effect on every target at the same time. The finish callback
 * passed to HandleFireAnim runs when the last target's hit effect reports completion, not when the
 * muzzle effect ends.
 */
using UnityEngine;
using UnityEngine.Events;

public class Action_07Jiguanqiang : BaseAtkAction, I_Action
{
    public GameObject fireAnimObj;
    public GameObject defAnimObj;

    public void Excute(BattleCommand bc, UnityAction onActionFinish)
    {
        TankStat ts = bc.user.tankStat;
        // With no tank stat there is nothing to fire, so the action completes at once with no
        // animation.
        if (ts == null)
        {
            onActionFinish.Invoke();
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
        // Parenting to the user makes firepos a local offset from the tank.
        newobj.transform.SetParent(bc.user.transform);
        newobj.transform.localPosition = firepos;
        newobj.GetComponent<I_Anim>().AnimStart(() => {
            newobj.SetActive(false);
            Destroy(newobj);
        });

        // Shared by the per-target callbacks: with 3 targets, the third completion invokes
        // onfinish.
        int animCount = 0;
        int animMax = bc.targets.Count;

        foreach (Battler tg in bc.targets)
        {
            ActionUtil.HandleDefAnim(tg, defAnimObj, false, () =>
            {
                animCount++;
                if (animCount >= animMax)
                {
                    onfinish.Invoke();
                }
            });
        }
    }
}
