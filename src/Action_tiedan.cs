/*
 * Fires an iron shell. One unit of the ammo item is spent up front, the item is dropped from the
 * tank's ammo list when it runs out, and the cost is broadcast before the shared BaseAtkAction
 * flow starts. The muzzle animation adds recoil to the shooter, and the defence step may add a
 * follow-up buff to the target instead of playing an effect.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

public class Action_tiedan : BaseAtkAction, I_Action {
    public GameObject fireAnimObj;
    public GameObject flyAnimObj;

    public void Excute(BattleCommand bc, UnityEngine.Events.UnityAction onActionFinish) {
        // Ammo is spent before the shot, so the cost applies even if the attack then misses.
        bc.itemInstance.num -= 1;
        if (bc.itemInstance.num <= 0) {
            var tankStat = SaveManager.GetSavePlayer().GetTankStatById(bc.actorStat.tankId);
            tankStat.ammos.Remove(bc.itemInstance);
        }
        // Looked up again after the possible removal, so the broadcast carries the ammo list as it
        // stands after this shot.
        var tankStat2 = SaveManager.GetSavePlayer().GetTankStatById(bc.actorStat.tankId);
        TeamBattleClient.BroadcastShellCost(bc.user, tankStat2, bc.itemInstance.id, bc.holeIndex);
        OnExcute(bc, onActionFinish, () => {
            firepos = bc.GetTankFirePos();
        });
    }

    public override void HandleFireAnim(UnityAction onfinish) {
        var newobj = GameObject.Instantiate(fireAnimObj);
        // The first callback pushes the shooter 0.2 along x as recoil, and the second restores the
        // offset and reports the fire step done. The base flow therefore resumes from AnimZhupao's
        // second callback, not from AnimStart's completion.
        newobj.GetComponent<AnimZhupao>().Init(() => {
            bc.user.Offset(new Vector3(0.2f, 0, 0));
        }, () => {
            bc.user.Offset(new Vector3(0, 0, 0));
            onfinish();
        });
        newobj.transform.localPosition = firepos + bc.user.transform.position;
        newobj.GetComponent<I_Anim>().AnimStart(() => {
            newobj.SetActive(false);
            GameObject.Destroy(newobj);
        });
    }

    public override void HandleFlyAnim(Battler target, UnityAction onfinish) {
        var flyobj = GameObject.Instantiate(flyAnimObj);
        flyobj.GetComponent<AnimMoveWithShell>().Init(firepos + bc.user.transform.position, target.GetDefAnimPos(false), 3f);
        flyobj.GetComponent<I_Anim>().AnimStart(() => {
            flyobj.SetActive(false);
            GameObject.Destroy(flyobj);
            onfinish();
        });
    }

    public override void HandleDefAnim(Battler target, DamageInput damageInput, UnityAction onfinish) {
        if (!damageInput.isMiss) {
            var buff = target.GetBuffNum(BuffID.tiedanFlag);
            if (buff != null) {
                // The chance falls by 0.1 per remaining turn of the tiedanFlag buff. With 3 turns
                // left it is 0.7, and with 10 or more it is zero or less, so zhongtiedan is never
                // added.
                float rate = 1 - buff.turnLeft * 0.1f;
                if (UnityEngine.Random.Range(0, 1f) < rate) {
                    damageInput.defer.AddBuff(BuffID.zhongtiedan, 1);
                }
            }
        }
        // Reached on every path, including misses and targets without the flag, so the flow always
        // continues.
        onfinish();
    }
}
