/*
 * Self-buff turn with three outcomes. While maxieerxutuo is absent, a 50% roll heals 500 HP,
 * capped at max, and reaching the cap also adds a maxieer stack. On the other half of the roll a
 * maxieer stack is added, and at intensity 6 the stacks are removed and maxieerxutuo is added for
 * 3. While maxieerxutuo is present, the turn only lowers it by one and shows a message.
 */
using UnityEngine;
using UnityEngine.Events;

public class Action_maxieer : MonoBehaviour, I_Action {
	void I_Action.Excute(BattleCommand bc, UnityAction onActionFinish) {
		var buff = bc.user.GetBuffNum(BuffID.maxieerxutuo);
		if (buff == null) {
			BattleMsgPanel.GetInstance().Open(bc.user.GetMsgAtkWithText("磕了一瓶"), true, () => {
				if (Random.Range(0.0f, 1.0f) < 0.5f) {
					int prevHp = bc.user.enemyHp;
					bc.user.enemyHp += 500;
					// The heal is capped: HP 800 of a max of 1000 goes to 1300, is set back to
					// 1000, and the broadcast heal amount is 200.
					if (bc.user.enemyHp > bc.user.GetEnemyHpMax()) {
						bc.user.enemyHp = bc.user.GetEnemyHpMax();
						bc.user.AddBuffWithIntensity(BuffID.maxieer, 1, 1);
						TeamBattleClient.BroadcastHeal(bc.user, bc.user.enemyHp, bc.user.enemyHp - prevHp);
						BattleMsgPanel.GetInstance().Open("肌肉强劲了！", false, () => {
							BattleManager.GetInstance().WaitCommon(0.3f,()=>{
									onActionFinish.Invoke();
							});
						});
					}
					else {
						TeamBattleClient.BroadcastHeal(bc.user, bc.user.enemyHp, bc.user.enemyHp - prevHp);
						BattleMsgPanel.GetInstance().Open("精神抖擞了！", false, () => {
							BattleManager.GetInstance().WaitCommon(0.3f,()=>{
									onActionFinish.Invoke();
								});
							
						});
					}
				}
				else {
					bc.user.AddBuffWithIntensity(BuffID.maxieer, 1, 1);
					// Intensity is read after the stack is added. Below 6 the stack is kept; at 6
					// or more maxieer is swapped for maxieerxutuo.
					if (bc.user.GetBuffNum(BuffID.maxieer).intensity < 6) {
						BattleMsgPanel.GetInstance().Open("肌肉强劲了！", false, () => {
							BattleManager.GetInstance().WaitCommon(0.3f,()=>{
									onActionFinish.Invoke();
							});
						});
					}
					else {
						bc.user.RemoveBuff(BuffID.maxieer);
						bc.user.AddBuff(BuffID.maxieerxutuo, 3);
						BattleMsgPanel.GetInstance().Open("虚脱了！提不上劲了！", false, () => {
							BattleManager.GetInstance().WaitCommon(0.3f,()=>{
									onActionFinish.Invoke();
							});
						});
					}
				}
			});
		}
		else {
			// turnLeft is copied before ReduceBuff so that the recovery message uses the value
			// before the reduction, which is 1.
			int leftTurn = buff.turnLeft;
			bc.user.ReduceBuff(BuffID.maxieerxutuo, 1);
			if (leftTurn == 1) {
				string content = bc.user.GetMsgAtkWithText("恢复了！当心！");
				BattleMsgPanel.GetInstance().Open(content, false, () => {
					BattleManager.GetInstance().WaitCommon(0.3f,()=>{
									onActionFinish.Invoke();
							});
				});
			}
			else {
				string content = bc.user.GetMsgAtkWithText("虚脱中！提不上劲！");
				BattleMsgPanel.GetInstance().Open(content, false, () => {
					BattleManager.GetInstance().WaitCommon(0.3f,()=>{
									onActionFinish.Invoke();
							});
				});
			}
		}
	}
}
