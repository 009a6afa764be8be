/*
 * Routes server pushes that reach the hot-update layer to handlers by op number. Each handler
 * parses its JSON and passes it to the battle client or to a window, often with a toast through
 * HotfixBridge.Tip. Unknown ops are ignored. An exception thrown while handling a push is caught
 * and logged, so it does not escape to the caller.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TorsaVia;
using UnityEngine;

namespace GameHotfix
{
    /// <summary>
    /// 服务器推送的热更入口：NetManager.HandleServerPush 自己不处理的推送经 HotfixBootstrap.RelayPush 转到这里
    /// （主线程）。组队战斗的推送转回 TeamBattleClient 的入口，社交类推送变成轻提示。
    ///   9403 {roomId,from,type,seq,data}  战斗帧 → TeamBattleClient.OnFrame（NetManager 转发前已用 NoteInboundEnvelope 派发过，同一条会被去重）
    ///   9402 BattlePushMsg                 action 1 受邀 → TeamBattleClient.OnInvitedToBattle（其余动作 TeamBattleClient 自己订阅的推送会处理）
    ///   9401 TeamPushMsg                   队伍变化 → 提示 text，组队窗口记下邀请 / 重拉（TeamBattleClient 自己订阅推送后重拉 op 26）
    ///   9303 MailPushMsg / 9301 FriendPushMsg / 9302 {action,id,itemName,price,currency,text} → 提示，对应窗口开着就重拉
    /// 世界 BOSS 的推送（9411/9420~9422）由 WorldBossClient 自己订阅，原生没有给热更的入口，这里不接。
    /// </summary>
    public static class HotfixEntry
    {
        public static void OnServerPush(int op, string json)
        {
            try
            {
                switch (op)
                {
                    case 9403: OnBattleFrame(json); break;
                    case 9402: OnBattleRoom(json); break;
                    case 9401: OnTeam(json); break;
                    case 9303: OnMail(json); break;
                    case 9301: OnFriend(json); break;
                    case 9302: OnMarket(json); break;
                }
            }
            catch (Exception ex)
            {
                Debug.LogWarning("[Hotfix] 推送 " + op + " 处理异常（已隔离）：" + ex.Message);
            }
        }

        static void OnBattleFrame(string json)
        {
            var jo = JObject.Parse(json);
            // data 的取法与 TeamBattleClient.NoteInboundEnvelope 一致，去重才认得出是同一条
            JToken token = jo["data"];
            // A missing or null data gives "", a string is used as it is, and anything else is
            // sent as compact JSON.
            string data = token == null || token.Type == JTokenType.Null ? ""
                : token.Type == JTokenType.String ? (string)token : token.ToString(Formatting.None);
            // type and from go through Long, so they may arrive as numbers or as numeric strings.
            TeamBattleClient.OnFrame((int)Long(jo["type"]), Long(jo["from"]), data);
        }

        static void OnBattleRoom(string json)
        {
            var msg = JsonUtility.FromJson<BattlePushMsg>(json);
            // Only action 1 with a member is handled here; every other battle-room push is
            // dropped.
            if (msg == null || msg.action != 1 || msg.member == null) return;
            TeamBattleClient.OnInvitedToBattle(msg.roomId, msg.member.accountId, msg.text ?? "");
        }

        static void OnTeam(string json)
        {
            var msg = JsonUtility.FromJson<TeamPushMsg>(json);
            if (msg == null) return;
            // The tip appears only when text is non-empty, with a reply hint added for action 1,
            // but PartyWindow always receives the push.
            if (!string.IsNullOrEmpty(msg.text)) HotfixBridge.Tip(msg.text + (msg.action == 1 ? "（在「组队」里答复）" : ""));
            PartyWindow.OnPush(msg);
        }

        static void OnMail(string json)
        {
            var msg = JsonUtility.FromJson<MailPushMsg>(json);
            if (msg == null) return;
            // The unclaimed count is added only when it is positive.
            HotfixBridge.Tip("收到新邮件「" + msg.title + "」" + (msg.unclaimed > 0 ? "（未领取 " + msg.unclaimed + " 封）" : ""));
            MailWindow.Changed();
        }

        static void OnFriend(string json)
        {
            var msg = JsonUtility.FromJson<FriendPushMsg>(json);
            if (msg == null || msg.friend == null) return;
            // The friend window is refreshed before the tip, so an action outside 1–4 still
            // refreshes it without a tip.
            FriendWindow.Changed();
            string who = string.IsNullOrEmpty(msg.friend.name) ? "有玩家" : msg.friend.name;
            switch (msg.action)
            {
                case 1: HotfixBridge.Tip(who + " 申请加你为好友"); break;
                case 2: HotfixBridge.Tip(who + " 通过了你的好友申请"); break;
                case 3: HotfixBridge.Tip(who + " 拒绝了你的好友申请"); break;
                case 4: HotfixBridge.Tip(who + " 解除了与你的好友关系"); break;
            }
        }

        static void OnMarket(string json)
        {
            var jo = JObject.Parse(json);
            string text = (string)jo["text"];
            // When there is no server text and action is 1, a sold message is built from itemName;
            // otherwise no tip is shown, but MarketWindow is always told.
            if (string.IsNullOrEmpty(text) && (int?)jo["action"] == 1)
                text = "你的「" + (string)jo["itemName"] + "」已售出，货款待领取";
            if (!string.IsNullOrEmpty(text)) HotfixBridge.Tip(text);
            MarketWindow.Changed();
        }

        /// <summary>
        /// Integers are taken directly, floats are truncated (2.9 gives 2), and strings are parsed,
        /// giving 0 when parsing fails; a missing token gives 0.
        /// </summary>
        static long Long(JToken t)
        {
            if (t == null) return 0;
            if (t.Type == JTokenType.Integer) return (long)t;
            if (t.Type == JTokenType.Float) return (long)(double)t;
            long v;
            return long.TryParse((string)t, out v) ? v : 0;
        }
    }
}
