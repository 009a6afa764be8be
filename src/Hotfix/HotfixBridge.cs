/*
 * Carries requests from native code to the hotfix world, which polls them each frame. It holds one
 * UI request slot, where a newer request replaces an untaken one, and two first-in-first-out
 * queues for tips and events, each capped at MaxQueued, with the oldest dropped when full.
 * Requests are accepted only while HotReady holds, and callers use a false return to fall back to
 * native UI. The lower section wraps native queries and actions that work without the hotfix
 * world.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using TorsaVia.WorldBoss;

namespace TorsaVia
{
    /// <summary>
    /// 原生 ↔ 热更 DLL 的桥（原生这一侧）。
    /// 原生代码不直接调用热更界面：要弹的界面、要显示的提示、要通知的事件先挂在这里，
    /// 由热更世界的 GameHotfix.HotfixMain.OnTick（HotfixBootstrap 每帧调用）来取：
    ///   TakeUiRequest(out kind, out json) —— 取走当前界面请求（同一时刻只有一个，新请求顶掉没被取走的旧请求），
    ///                                       取走后 UiRequestTaken 为 true；
    ///   TakeTip(out text)                 —— 逐条取提示（先进先出）；
    ///   TakeEvent(out name, out json)     —— 逐条取事件（先进先出）。
    /// 热更世界没加载（或本地战斗测试接管、OnTick 不跑）时不挂请求：RequestUi 等返回 false，调用方走原生兜底。
    /// 热更侧接手「使用」的道具 id 由热更世界加载时登记进 HotUseItemIds。
    /// 其余查询（地图、战车、战斗状态）直接读原生数据，热更没加载也能用。
    /// </summary>
    public static class HotfixBridge
    {
        /// <summary>
        /// This cap applies to the tip queue and the event queue separately. A 33rd entry pushes
        /// out the oldest one.
        /// </summary>
        private const int MaxQueued = 32;

        private static string _uiKind;
        private static string _uiJson;
        private static bool _uiPending;
        /// <summary>
        /// _uiTaken is separate from _uiPending, so callers can tell "taken" apart from "cancelled
        /// or never queued".
        /// </summary>
        private static bool _uiTaken;
        private static readonly Queue<string> _tips = new Queue<string>();
        private static readonly Queue<KeyValuePair<string, string>> _events = new Queue<KeyValuePair<string, string>>();

        /// <summary>热更侧接手「使用」的道具 id（热更世界加载时登记）。</summary>
        public static readonly HashSet<string> HotUseItemIds = new HashSet<string>(StringComparer.Ordinal);

        /// <summary>热更世界已加载且每帧 OnTick 在跑。</summary>
        private static bool HotReady
        {
            // This requires a loaded domain and no active local battle test, because in that test
            // OnTick does not run.
            get { return HotfixBootstrap.Domain != null && !WorldBossLocalTest.Active; }
        }

        // ===================== 界面请求 =====================

        /// <summary>最近一次 RequestUi 的请求已被热更层取走。</summary>
        public static bool UiRequestTaken
        {
            get { return _uiTaken; }
        }

        /// <summary>请热更层弹出 kind 界面（json 为参数对象）。热更未就绪返回 false。</summary>
        public static bool RequestUi(string kind, string json)
        {
            // The taken flag resets on every call, including rejected ones, so UiRequestTaken
            // always refers to the latest attempt.
            _uiTaken = false;
            if (string.IsNullOrEmpty(kind) || !HotReady)
            {
                _uiPending = false;
                return false;
            }
            _uiKind = kind;
            _uiJson = string.IsNullOrEmpty(json) ? "{}" : json;
            _uiPending = true;
            return true;
        }

        /// <summary>撤销还没被取走的界面请求（原生兜底界面接手时调用）。</summary>
        public static void ClearUiRequest()
        {
            // This leaves _uiTaken untouched. A cancelled request therefore never reads as taken.
            _uiPending = false;
            _uiKind = null;
            _uiJson = null;
        }

        /// <summary>热更层（HotfixMain.OnTick）取走当前界面请求。</summary>
        public static bool TakeUiRequest(out string kind, out string json)
        {
            kind = null;
            json = null;
            if (!_uiPending) return false;
            kind = _uiKind;
            json = _uiJson;
            ClearUiRequest();
            // The flag is set after ClearUiRequest, because that method resets the slot but not
            // this flag.
            _uiTaken = true;
            return true;
        }

        /// <summary>售货机抽奖交给热更层演出（times 次）。</summary>
        public static bool TryRequestLotteryDraw(int times)
        {
            return RequestUi("lotteryDraw", "{\"times\":" + times + "}");
        }

        /// <summary>背包里「使用」热更侧接手的道具。</summary>
        public static bool RequestUseItem(string itemId, int num)
        {
            // JsonEscape quotes and escapes the id, so ids containing quotes still give valid
            // JSON.
            return RequestUi("useItem", "{\"id\":" + JsonEscape(itemId) + ",\"num\":" + num + "}");
        }

        public static bool IsHotUseItem(string itemId)
        {
            return !string.IsNullOrEmpty(itemId) && HotReady && HotUseItemIds.Contains(itemId);
        }

        // ===================== 提示 / 事件 =====================

        /// <summary>轻提示：记日志；热更就绪时交给热更层显示。</summary>
        public static void Tip(string text)
        {
            if (string.IsNullOrEmpty(text)) return;
            Debug.Log("[Tip] " + text);
            if (!HotReady) return;
            // When the queue is full, the oldest tip is dropped to make room.
            if (_tips.Count >= MaxQueued) _tips.Dequeue();
            _tips.Enqueue(text);
        }

        public static bool TakeTip(out string text)
        {
            // The queue only ever holds non-empty strings, so a null result always means the queue
            // was empty.
            text = _tips.Count > 0 ? _tips.Dequeue() : null;
            return text != null;
        }

        /// <summary>通知热更层一个事件（json 为参数对象）。热更未就绪返回 false。</summary>
        public static bool RequestEvent(string name, string json)
        {
            if (string.IsNullOrEmpty(name) || !HotReady) return false;
            if (_events.Count >= MaxQueued) _events.Dequeue();
            // An empty or null json becomes "{}", so takers always receive an object.
            _events.Enqueue(new KeyValuePair<string, string>(name, string.IsNullOrEmpty(json) ? "{}" : json));
            return true;
        }

        public static bool TakeEvent(out string name, out string json)
        {
            name = null;
            json = null;
            if (_events.Count == 0) return false;
            KeyValuePair<string, string> e = _events.Dequeue();
            name = e.Key;
            json = e.Value;
            return true;
        }

        // ===================== 原生查询 / 动作 =====================

        /// <summary>热更配置的剧情（HotStoryRegistry 登记）交给对话管理器跑。</summary>
        public static void StartStory(string storyId)
        {
            TalkManager talk = TalkManager.GetInstance();
            if (talk == null)
            {
                Debug.LogWarning("[Hotfix] 剧情 " + storyId + " 无法开始：当前场景没有 TalkManager");
                return;
            }
            talk.StartTalk(storyId);
        }

        /// <summary>当前所在地图 id（不在大地图时为空）。</summary>
        public static string GetLocId()
        {
            GameManager gm = GameManager.GetInstance();
            // The result is an empty string both without a GameManager and when its scene id is
            // null.
            return gm != null ? gm.activeGameSceneId ?? "" : "";
        }

        /// <summary>存档里是否已有这个底盘的战车。</summary>
        public static bool HasTank(string dipanId)
        {
            return StoryRuntime.HasTank(dipanId);
        }

        public static string GetTankDisplayName(string dipanId)
        {
            return StoryRuntime.TankDisplayName(dipanId);
        }

        /// <summary>正在战斗：战斗场景已加载，或在队伍战房间里。</summary>
        public static bool IsInBattle()
        {
            if (SceneManager.GetSceneByName(SceneID.Battle).isLoaded) return true;
            return TeamBattleClient.InBattleNow;
        }

        /// <summary>把字符串写成 JSON 字符串字面量（带引号）。</summary>
        public static string JsonEscape(string value)
        {
            // A null value is written as the empty JSON string "\"\"", never as the literal null.
            return JsonConvert.ToString(value ?? "");
        }

        public static void Log(string text)
        {
            Debug.Log("[Hotfix] " + text);
        }
    }
}
