/*
 * Throws a returning blade through the BaseAtkAction flow, setting battle posture 2 for the throw
 * and 0 again when damage starts. Each flight plays the hit sound and a secondary defence effect
 * from its Init callback. The base flow waits only for the flight to end.
 */
using UnityEngine;
using UnityEngine.Events;

public class Action_Zhanfu : BaseAtkAction, I_Action
{
    public GameObject defdefAnim;
    public AudioClip defdefAC;
    public void Excute(BattleCommand bc, UnityEngine.Events.UnityAction onActionFinish)
    {
        bc.user.SetBattlePosture(2);
        OnExcute(bc, onActionFinish, () => {
            // Unlike the shell actions, firepos here is a world position and is used without
            // adding the user's position.
            firepos = bc.user.transform.Find("holdWeapon").GetChild(0).position;
        });
    }

    public override float GetWaitTime(int i)
    {
        // Grows by 0.4 per index, so index 0 returns 0 and index 2 returns 0.8.
        return 0.4f * i;
    }

    public override void HandleFlyAnim(Battler target, UnityEngine.Events.UnityAction onfinish)
    {
        var newobj = GameObject.Instantiate(bwc.fireFly);
        // The callback passed to Init plays the hit sound and the defence effect, and the
        // completion of that defence animation is ignored; only the end of the flight calls
        // onfinish.
        newobj.GetComponent<AnimHuixuanbiao>().Init(firepos, target.GetDefAnimPos(false), () => {
            target.PlaySE(defdefAC);
            ActionUtil.HandleDefAnim(target, defdefAnim, false, () => {
            });
        }, 3f);
        newobj.GetComponent<I_Anim>().AnimStart(() => {
            newobj.SetActive(false);
            GameObject.Destroy(newobj);
            onfinish();
        });
    }

    public override void HandleDamage(UnityAction onfinish, int handleIndex)
    {
        // The posture is reset before the base damage step runs.
        bc.user.SetBattlePosture(0);
        base.HandleDamage(onfinish, handleIndex);
    }
}
