/*
 * Chooses one of three enemy moves from how many living allies named Waren are in the enemy group.
 * None forces a summon, five forces the covering command, and any other count picks cover, summon
 * or heal at random. Each move chains messages on the battle message panel and calls
 * onActionFinish only from the last message's callback.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class Action_shuigui : MonoBehaviour, I_Action {
    public string actionText = "通知了同伴";

    void I_Action.Excute(BattleCommand bc, UnityEngine.Events.UnityAction onActionFinish) {
        // Counts children of EnemyGroup named exactly "Waren" whose enemyHp is above zero, so
        // defeated ones still in the hierarchy are not counted.
        int yuanliang = 0;
        var tf = BattleManager.GetInstance().battlerParent.transform.Find("EnemyGroup");
        foreach (Transform item in tf) {
            if (item.name.Equals("Waren")) {
                if (item.GetComponent<Battler>().enemyHp > 0) {
                    yuanliang++;
                }
            }
        }

        if (yuanliang == 0) {
            Zhaohuan(bc, onActionFinish);
        }
        else if (yuanliang == 5) {
            Fadai(bc, onActionFinish);
        }
        else {
            // Int Range(0, 3) yields 0, 1 or 2 with equal odds, so each of the three moves has a
            // one-in-three chance.
            int rd = UnityEngine.Random.Range(0, 3);
            if (rd == 0) {
                Fadai(bc, onActionFinish);
            }
            else if (rd == 1) {
                Zhaohuan(bc, onActionFinish);
            }
            else if (rd == 2) {
                Huixue(bc, onActionFinish);
            }
        }
    }

    /// <summary>
    /// Heals the user by a flat 100, capped at enemyHpMax, and broadcasts the new hp together with
    /// the amount actually gained. For example, 950 of 1000 becomes 1000, broadcasts a gain of 50
    /// and shows the full-heal message.
    /// </summary>
    private void Huixue(BattleCommand bc, UnityEngine.Events.UnityAction onActionFinish) {
        string text = bc.user.GetMsgAtkWithText("潜了潜水");
        BattleMsgPanel.GetInstance().Open(text, true, () => {
            int oldHp = bc.user.enemyHp;
            bc.user.enemyHp += 100;
            string msg = null;
            if (bc.user.enemyHp > bc.user.enemyHpMax) {
                bc.user.enemyHp = bc.user.enemyHpMax;
                msg = "生命恢复满了！";
            }
            else {
                msg = "恢复了部分生命！";
            }
            TeamBattleClient.BroadcastHeal(bc.user, bc.user.enemyHp, bc.user.enemyHp - oldHp);
            BattleMsgPanel.GetInstance().Open(msg, false, () => {
                onActionFinish();
            });
        });
    }

    /// <summary>
    /// Asks BattleManager for a battler to summon, and a null result shows the failure message
    /// instead. HandleSummon is called inside the announcement's callback, after it closes and
    /// before onActionFinish.
    /// </summary>
    private void Zhaohuan(BattleCommand bc, UnityEngine.Events.UnityAction onActionFinish) {
        string msg = bc.user.GetMsgAtkWithText(actionText);
        BattleMsgPanel.GetInstance().Open(msg, true, () => {
            var battlerToSummon = BattleManager.GetInstance().GetToSummon();
            if (battlerToSummon != null) {
                string name = StringUtil.GetNameById(battlerToSummon.id);
                BattleMsgPanel.GetInstance().Open(string.Format("{0}出现了！", name), false, () => {
                    BattleManager.GetInstance().HandleSummon(battlerToSummon);
                    onActionFinish();
                });
            }
            else {
                BattleMsgPanel.GetInstance().Open(string.Format("但没有出现！"), false, () => {
                    onActionFinish();
                });
            }
        });
    }

    /// <summary>
    /// Only shows two chained messages before finishing; no battler state is changed in this
    /// method.
    /// </summary>
    private void Fadai(BattleCommand bc, UnityEngine.Events.UnityAction onActionFinish) {
        string msg = bc.user.GetMsgAtkWithText("命令蛙人掩护自己");
        BattleMsgPanel.GetInstance().Open(msg, true, () => {
            BattleMsgPanel.GetInstance().Open(bc.user.GetBattlerName() + "更难被打中了！", false, () => {
                onActionFinish();
            });
        });
    }
}
