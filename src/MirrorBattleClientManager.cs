/*
 * Mirror network manager that only forwards client lifecycle events to MirrorBattleClient: it
 * ticks the client after Mirror's own update, registers message handlers when the client starts,
 * and reports connects and disconnects.
 */
using UnityEngine;
using Mirror;
using TorsaVia;

namespace HunterMirrorBattle
{
    /// <summary>
    /// 客户端侧的 NetworkManager。
    /// 只做客户端：每帧驱动客户端逻辑、连上/断开时通知客户端。
    /// </summary>
    public class MirrorBattleClientManager : Mirror.NetworkManager
    {
        /// <summary>每帧把客户端逻辑跑起来。</summary>
        public override void Update()
        {
            base.Update();
            // Any exception from the client tick is swallowed here, so it never escapes Unity's
            // Update.
            try { MirrorBattleClient.TickAuto(); } catch { /* 忽略 */ }
        }

        /// <summary>客户端起来了：自定义消息处理函数注册进 Mirror。</summary>
        public override void OnStartClient()
        {
            MirrorBattleClient.PrepareHandlers();
        }

        /// <summary>连上了战斗服。</summary>
        public override void OnClientConnect()
        {
            MirrorBattleClient.NoteConnected("");
        }

        /// <summary>连接断了。</summary>
        public override void OnClientDisconnect()
        {
            MirrorBattleClient.NoteDisconnected();
        }
    }
}
