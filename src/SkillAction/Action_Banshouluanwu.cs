/*
 * Performs a throwing attack with the held weapon. Before the shared flow it sets a battle
 * posture, attaches a new one-count item instance to the command, spends one skill use, and
 * derives an attack bonus and a buff from the skill's config numbers. Each flight launches the
 * weapon's fireFly prefab from the weapon, and the hit sound plays once per execution. Damage
 * handling resets the posture first and removes the buff after the base damage completes.
 */
using UnityEngine;
using UnityEngine.Events;

public class Action_Banshouluanwu : BaseAtkAction, I_Action
{
    public GameObject defdefAnim;
    public AudioClip defdefAC;
    private bool defAcFlag;

    private Battler target;

    public void Excute(BattleCommand bc, UnityAction onActionFinish)
    {
        bc.user.SetBattlePosture(2);

        bc.itemInstance = new ItemInstance("ea_0009", 1, false, 0, 0);
        bc.skillInstance.useTimesLeft--;

        int[] busArr = DataUtil.GetSkillConfigNumArr(bc.skillInstance);
        // Example: strength 20 and busArr[0] of 3 give atkFix 60, and the int cast truncates any
        // fraction; busArr[1] serves as both the buff count and its intensity.
        bc.atkFix = (int)(bc.user.GetHumanStrength() * busArr[0]);
        bc.user.AddBuffWithIntensity(BuffID.bashouluanwu, busArr[1], busArr[1]);
        // Reset here so the hit sound plays once per Excute even though HandleFlyAnim runs for
        // each flight.
        defAcFlag = false;

        OnExcute(bc, onActionFinish, () => {
            firepos = bc.user.transform.Find("holdWeapon").GetChild(0).position;
        });
    }

    public override float GetWaitTime(int i)
    {
        // Staggers hits by 0.4 seconds each: index 0 waits 0 and index 2 waits 0.8.
        return 0.4f * i;
    }

    public override void HandleFlyAnim(Battler target, UnityAction onfinish)
    {
        // The hit callback below uses the target passed to this call.
        this.target = target;
        GameObject newobj = Instantiate(bwc.fireFly);
        newobj.GetComponent<AnimHuixuanbiao>().Init(firepos, target.GetDefAnimPos(false), () => {
            if (!defAcFlag)
            {
                defAcFlag = true;
                target.PlaySE(defdefAC);
            }

            ActionUtil.HandleDefAnim(target, defdefAnim, false, () => {

            });

        }, 3f);
        newobj.GetComponent<I_Anim>().AnimStart(() => {
            newobj.SetActive(false);
            Destroy(newobj);
            onfinish.Invoke();
        });
    }

    public override void HandleDamage(UnityAction onfinish, int handleIndex)
    {
        // Posture returns to 0 before damage is applied, and the buff is removed only after the
        // base handler finishes.
        bc.user.SetBattlePosture(0);
        base.HandleDamage(() => {
            bc.user.RemoveBuff(BuffID.bashouluanwu);
            onfinish.Invoke();
        }, handleIndex);
    }
}
