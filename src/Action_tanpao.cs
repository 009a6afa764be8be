/*
 * Fires a tank shell through the shared BaseAtkAction flow, supplying its own muzzle, flight and
 * defence animations. The shot is refused with a message when no ammo item is attached or its
 * count is zero. Otherwise the hit count is adjusted to the ammo before OnExcute runs, with a
 * callback that sets firepos from the tank's fire point.
 */
using UnityEngine;
using UnityEngine.Events;

public class Action_tanpao : BaseAtkAction, I_Action {
    public GameObject fireAnimObj;
    public GameObject flyAnimObj;
    public GameObject defAnimObj;

    public void Excute(BattleCommand bc, UnityEngine.Events.UnityAction onActionFinish) {
        if (bc.itemInstance == null || bc.itemInstance.num == 0) {
            BattleMsgPanel.GetInstance().Open(string.Format("{0}没有弹药", bc.user.battlerName), true, () => {
                onActionFinish();
            });
            return;
        }
        ActionUtil.FixOriginTimesByAmmoNum(bc);
        OnExcute(bc, onActionFinish, () => {
            // firepos is kept as an offset that the animation overrides below add to the user's
            // current position.
            firepos = bc.GetTankFirePos();
        });
    }

    public override void HandleFireAnim(UnityAction onfinish) {
        var newobj = GameObject.Instantiate(fireAnimObj);
        newobj.transform.localPosition = firepos + bc.user.transform.position;
        newobj.GetComponent<I_Anim>().AnimStart(() => {
            newobj.SetActive(false);
            GameObject.Destroy(newobj);
            // onfinish runs only after the muzzle animation ends and its object is destroyed, so
            // the base flow waits for it.
            onfinish();
        });
    }

    public override void HandleFlyAnim(Battler target, UnityAction onfinish) {
        var flyobj = GameObject.Instantiate(flyAnimObj);
        var pos = target.GetDefAnimPos(true);
        // Flies from the muzzle to the target's defence point, obtained with GetDefAnimPos(true),
        // with 2.5 as the last Init argument.
        flyobj.GetComponent<AnimTuolu>().Init(firepos + bc.user.transform.position, pos, 2.5f);
        flyobj.GetComponent<I_Anim>().AnimStart(() => {
            flyobj.SetActive(false);
            GameObject.Destroy(flyobj);
            onfinish();
        });
    }

    public override void HandleDefAnim(Battler target, DamageInput damageInput, UnityAction onfinish) {
        // Passes true to ActionUtil.HandleDefAnim, where the single-shot gun action passes false.
        ActionUtil.HandleDefAnim(target, defAnimObj, true, () => {
            onfinish();
        });
    }
}
