/*
 * Holds the entry points the host calls. OnTick empties the queued tips and events each frame,
 * takes at most one UI request, then advances HotUi. Each event and UI request runs in Guard, so
 * an exception is logged and the rest of the tick still runs. OnSceneLoaded stores the scene name
 * that OnEnterGame logs. OnEnterGame adds the menu buttons and hooks chat.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;
using TorsaVia;
using UnityEngine;

namespace GameHotfix
{
    /// <summary>
    /// 热更世界的入口（原生 HotfixBootstrap 经 ILRuntime 域按名字调用）：
    ///   OnLoaded(note)        —— DLL 加载好后调一次；
    ///   OnTick(deltaTime)     —— 每帧：取 HotfixBridge 挂着的提示 / 事件 / 界面请求并处理；
    ///   OnSceneLoaded(name)   —— 每次场景加载；
    ///   OnEnterGame()         —— 进入游戏世界场景：功能按钮栏加上热更层的入口（HotMenu）。
    /// </summary>
    public static class HotfixMain
    {
        static string _scene = "";

        public static void OnLoaded(string note)
        {
            // 热更侧接手「使用」的道具：目前没有（背包里的道具都走原生使用流程）。
            HotfixBridge.HotUseItemIds.Clear();
            HotfixBridge.Log("热更世界已启动：" + note);
        }

        public static void OnTick(float deltaTime)
        {
            string text;
            // All waiting tips are queued as toasts in one tick.
            while (HotfixBridge.TakeTip(out text))
                HotUi.Toast(text);

            string name, json;
            while (HotfixBridge.TakeEvent(out name, out json))
                Guard("事件 " + name, () => OnEvent(name, json));

            string kind;
            // Only one UI request is handled per tick; any others wait for later frames.
            if (HotfixBridge.TakeUiRequest(out kind, out json))
                Guard("界面请求 " + kind, () => OnUiRequest(kind, json));

            // HotUi advances after the tips are queued, so a toast taken this tick can appear in
            // the same frame.
            HotUi.Tick(deltaTime);
        }

        public static void OnSceneLoaded(string sceneName)
        {
            _scene = sceneName ?? "";
            HotfixBridge.Log("场景已加载：" + _scene);
        }

        public static void OnEnterGame()
        {
            HotfixBridge.Log("进入游戏世界（" + _scene + "），账号 " + NetSession.AccountId + " 区服 " + NetSession.ServerId);
            HotMenu.AddButtons();
            // Hooking chat when the game is entered lets whisper toasts arrive before the chat
            // window is first opened; Hook ignores repeat calls.
            ChatWindow.Hook();
        }

        static void OnEvent(string name, string json)
        {
            switch (name)
            {
                case "battleDropReceived":
                    // 断线后补发的战斗掉落已进包：告诉玩家拿到了什么
                    string drops = DropText(JObject.Parse(json)["drops"] as JArray);
                    if (drops.Length > 0) HotUi.Toast("战斗掉落已补发：" + drops);
                    break;
                default:
                    HotfixBridge.Log("未处理的事件：" + name + " " + json);
                    break;
            }
        }

        static void OnUiRequest(string kind, string json)
        {
            JObject args = string.IsNullOrEmpty(json) ? new JObject() : JObject.Parse(json);
            switch (kind)
            {
                case "kick":
                    KickNoticeDialog.Show((string)args["reason"], () => NetManager.ReturnToLoginFromKick());
                    break;
                case "battleIntro":
                    // A missing boss counts as false and a missing introTime as 0.7 seconds.
                    HotUi.PlayBattleIntro((bool?)args["boss"] ?? false, (float?)args["introTime"] ?? 0.7f);
                    break;
                case "onekey_decompose":
                    OneKeyDecompose.Run();
                    break;
                case "lotteryDraw":
                    // A missing times value draws once.
                    VendingLottery.Draw((int?)args["times"] ?? 1);
                    break;
                case "useItem":
                    // 只有 OnLoaded 登记进 HotUseItemIds 的道具才会请求到这里；目前没有登记任何道具
                    HotfixBridge.Log("热更侧没有接手道具「" + (string)args["id"] + "」的使用");
                    break;
                default:
                    HotfixBridge.Log("未处理的界面请求：" + kind + " " + json);
                    break;
            }
        }

        /// <summary>drops:[{itemId,num}] → 「名字×数量、…」。</summary>
        static string DropText(JArray drops)
        {
            // Entries without an itemId are skipped and a missing num counts as 1:
            // [{itemId:a,num:2},{itemId:b}] gives "A×2、B×1", where A and B are the names
            // Native.ItemName returns.
            var sb = new StringBuilder();
            if (drops == null) return "";
            foreach (JToken d in drops)
            {
                string id = (string)d["itemId"];
                if (string.IsNullOrEmpty(id)) continue;
                if (sb.Length > 0) sb.Append('、');
                sb.Append(Native.ItemName(id)).Append('×').Append((int?)d["num"] ?? 1);
            }
            return sb.ToString();
        }

        static void Guard(string what, Action action)
        {
            // Only the exception message is logged; the exception is not passed on.
            try { action(); }
            catch (Exception ex) { Debug.LogWarning("[Hotfix] " + what + " 处理异常（已隔离）：" + ex.Message); }
        }
    }
}
