using UnityEngine;
using UnityEngine.Events;

namespace TorsaVia.WorldBoss
{
    /// <summary>
    /// 世界BOSS的四个动作对象（WorldBossAction_0..3）：0 护盾召唤、1 冻结、2 强力单体攻击、3 群体攻击。
    /// 出手顺序由 WorldBossBattle.QueuedAction 按本回合的机制决定，演出与结算在 WorldBossBattle.ExecuteBossAction。
    /// </summary>
    public sealed class WorldBossBossAction : MonoBehaviour, I_Action
    {
        public int action;

        public void Excute(BattleCommand command, UnityAction done)
        {
            BattleManager.GetInstance().StartCoroutine(WorldBossBattle.ExecuteBossAction(command, action, done));
        }
    }
}
