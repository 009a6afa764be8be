/*
 * Sends a periodic presence report while a team world-boss battle runs online on a connected
 * session. Update checks battle, team, session and connection state, schedules the next report ten
 * unscaled seconds ahead, and starts Send without awaiting it. The sending flag keeps at most one
 * request in flight at a time.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using static BattleSnapshotFeature;

namespace TorsaVia.WorldBoss
{
    public sealed class WorldBossTeamPresence : MonoBehaviour
    {
        const float Interval = 10f;
        float next; bool sending;

        void Update()
        {
            if (!WorldBossBattle.Active || !WorldBossBattle.Ledger.Team || WorldBossBattle.Completing ||
                !TeamBattleClient.InBattleNow || !SaveManager.OnlineMode || NetSession.ServerId <= 0 || sending ||
                Time.unscaledTime < next)
                return;
            NetManager manager = NetManager.Instance;
            if (manager == null || !manager.Connected) return;
            // The next time is set before sending, so a slow or failed request still waits the
            // full interval before the next one.
            next = Time.unscaledTime + Interval;
            Send(manager);
        }

        async Task Send(NetManager manager)
        {
            sending = true;
            try
            {
                BattleManager battle = BattleManager.GetInstance();
                BattleSnapshotDto dto = new BattleSnapshotDto
                {
                    role = WorldBossBattle.Ledger.Reporter ? 1 : 2,
                    isBoss = 1, tag = "world-boss-presence", turn = battle != null ? battle.turnNum : 0,
                    enemies = "", hp = "", names = "", pos = ""
                };
                NetMsg reply = await manager.RequestAsync(41, new BattleSnapshotReqDto { data = JsonUtility.ToJson(dto), clear = 0 }, 8000);
                if (reply == null || reply.code != 0) Debug.LogWarning("[WorldBoss] 组队战斗存活上报未确认");
            }
            catch (Exception exception) { Debug.LogWarning("[WorldBoss] 组队战斗存活上报失败：" + exception.Message); }
            finally { sending = false; }
        }
    }
}
