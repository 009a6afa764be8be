/*
 * Runs a held-weapon gun attack with no flight override. The fire stage spawns a muzzle effect and
 * then plays hit effects on all targets together, reporting done only when every target's hit
 * effect has completed.
 */
using UnityEngine;
using UnityEngine.Events;

public class Action_DogGun : BaseAtkAction, I_Action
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
        newobj.transform.position = firepos;
        newobj.GetComponent<I_Anim>().AnimStart(() => {
            newobj.SetActive(false);
            Destroy(newobj);
        });

        // Shared by the target callbacks: with 2 targets, the second completion invokes onfinish.
        int animCount = 0;
        int animMax = bc.targets.Count;

        foreach (Battler tg in bc.targets)
        {
            ActionUtil.HandleDefAnim(tg, bwc.defAnim, false, () =>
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
