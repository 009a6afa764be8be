/*
 * Sends NPC trade requests with opcode 57 and turns the replies into TradeResp objects delivered
 * through callbacks. QuoteAsync sends kind 0 with an empty reqId, and CommitAsync sends kind 1
 * with a fresh id from NewReqId. Each runs as a coroutine on the component it is called on and
 * polls the network task once per frame. A null reply or a nonzero code counts as failure;
 * otherwise ParseResp runs the data through Unwrap and JsonUtility. A null parse result goes to
 * the failure callback, not the success one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using TorsaVia;
using UnityEngine;

/// <summary>
/// 资源/NPC交易：客户端把勾中的物品送服务端（opcode 57），牌价/背包/发物全在服务端判定。
/// 这里只做“请求→解析回包”，不直接动本地背包、不弹通知。
/// 回包可能包成 {"data":"<json>"}，解析前先 Unwrap。
/// </summary>
public class NpcTradeClient : MonoBehaviour
{
    const int OpNpcTrade = 57;
    public const int BizSell = 1;
    public const int BizDecompose = 2;

    static NpcTradeClient instance;//单例：谁要谁建，不挂场景也能用
    /// <summary>
    /// Suffix for request ids, so ids built within the same tick still differ; it is static, so
    /// every instance shares it.
    /// </summary>
    static int _seq;

    /// <summary>取单例；场景里没有就自建一个挂上去（不依赖场景摆节点）。</summary>
    public static NpcTradeClient GetInstance()
    {
        if (instance != null) return instance;
        // Reuses a component already in the scene before creating a new one.
        instance = FindObjectOfType<NpcTradeClient>();
        if (instance != null) return instance;
        try
        {
            var go = new GameObject("NpcTradeClient", typeof(NpcTradeClient));
            var canvas = GameObject.Find("Canvas");
            // The new object is parented to the Canvas when one exists; otherwise it stays at the
            // scene root.
            if (canvas != null) go.transform.SetParent(canvas.transform, false);
            instance = go.GetComponent<NpcTradeClient>();
        }
        catch (System.Exception e)
        {
            Debug.LogError("[NPC交易] 自建实例失败：" + e);
        }
        return instance;
    }
    /// <summary>
    /// The last component to wake overwrites the cached singleton.
    /// </summary>
    void Awake() { instance = this; }

    /// <summary>
    /// 提交交易请求（kind=1）。items = 当前勾中的格子；每次带新 reqId。
    /// 服务端受理后回调 onAccepted，失败回调 onRejected。
    /// </summary>
    public void CommitAsync(int biz, List<TradeItem> items, Action<TradeResp> onAccepted, Action<string> onRejected)
    {
        StartCoroutine(CommitRoutine(biz, items, onAccepted, onRejected));
    }

    IEnumerator CommitRoutine(int biz, List<TradeItem> items, Action<TradeResp> onAccepted, Action<string> onRejected)
    {
        // Each commit gets a new reqId, while the quote path sends an empty one.
        var req = new TradeReq { kind = 1, biz = biz, reqId = NewReqId(biz), items = items };
        NetMsg resp = null; bool sent = false;
        Task<NetMsg> task = null;
        // If RequestAsync throws synchronously, task stays null and the request is handled below
        // as a network failure.
        try { task = TorsaVia.NetManager.Instance.RequestAsync(OpNpcTrade, req, 15000); }
        catch (Exception e) { Debug.LogWarning("[NPC交易] 发送失败：" + e.Message); }
        if (task != null)
        {
            while (!task.IsCompleted) yield return null;
            // A faulted or canceled task leaves sent false and resp null.
            if (task.Status == TaskStatus.RanToCompletion) { resp = task.Result; sent = true; }
            else Debug.LogWarning("[NPC交易] 请求未正常完成（status=" + task.Status + "）");
        }

        // For example, a reply with code 3 and an empty msg is rejected with the generic failure
        // text, and a null reply uses the network-error text.
        if (!sent || resp == null || resp.code != 0)
        {
            string why = resp == null ? "网络异常，请稍后再试"
                    : (string.IsNullOrEmpty(resp.msg) ? "操作失败" : resp.msg);
            Debug.LogWarning("[NPC交易] 提交被拒：" + why);
            if (onRejected != null) onRejected(why);
            yield break;
        }

        var parsed = ParseResp(resp);
        // A zero code with empty or unparseable data is still reported as a rejection.
        if (parsed == null) { if (onRejected != null) onRejected("回包异常，请稍后再试"); yield break; }
        Debug.Log($"[NPC交易] 服务端已受理：{parsed.count} 件 / 金 {parsed.gold} / 因 {parsed.legend}（已发邮箱）");
        if (onAccepted != null) onAccepted(parsed);
    }

    /// <summary>
    /// 估价：kind=0 只估价，不扣背包/不发物，返回合计金币 gold 与 legend。
    /// 只是预览，服务端才是判官。
    /// </summary>
    public void QuoteAsync(int biz, List<TradeItem> items, Action<TradeResp> onDone, Action<string> onFailed)
    {
        StartCoroutine(QuoteRoutine(biz, items, onDone, onFailed));
    }

    IEnumerator QuoteRoutine(int biz, List<TradeItem> items, Action<TradeResp> onDone, Action<string> onFailed)
    {
        var req = new TradeReq { kind = 0, biz = biz, reqId = "", items = items };
        NetMsg resp = null;
        Task<NetMsg> task = null;
        try { task = TorsaVia.NetManager.Instance.RequestAsync(OpNpcTrade, req, 15000); }
        catch (Exception e) { Debug.LogWarning("[NPC交易] 报价失败：" + e.Message); }
        if (task != null)
        {
            while (!task.IsCompleted) yield return null;
            // Unlike the commit path, a task that did not complete is not logged; it only leaves
            // resp null.
            if (task.Status == TaskStatus.RanToCompletion) resp = task.Result;
        }
        if (resp == null || resp.code != 0)
        {
            if (onFailed != null) onFailed(resp == null ? "网络异常" : (string.IsNullOrEmpty(resp.msg) ? "报价失败" : resp.msg));
            yield break;
        }
        var parsed = ParseResp(resp);
        if (parsed == null) { if (onFailed != null) onFailed("报价异常"); yield break; }
        if (onDone != null) onDone(parsed);
    }

    public static string NewReqId(int biz)
    {
        // For example, the third call with biz 1 returns "nt1-" followed by the current UTC ticks
        // and "-3".
        _seq++;
        return "nt" + biz + "-" + DateTime.UtcNow.Ticks + "-" + _seq;
    }

    static TradeResp ParseResp(NetMsg resp)
    {
        string raw = resp.data;
        // Empty data yields null, which both routines report as a failure.
        if (string.IsNullOrEmpty(raw)) return null;
        raw = Unwrap(raw);
        if (string.IsNullOrEmpty(raw)) return null;
        try { return JsonUtility.FromJson<TradeResp>(raw); }
        catch (Exception e) { Debug.LogWarning("[NPC交易] 回包解析失败：" + e.Message); return null; }
    }

    /// <summary>返回可能形如 {"data":"<json>"}，也可能是裸 json 或整串字符串。最多拆三层，剩下的当裸 json。</summary>
    static string Unwrap(string s)
    {
        // Each pass strips one layer. For example, {"data":"{\"ok\":1}"} gives {"ok":1} on the
        // first pass, and the second pass returns it because it has no data field.
        for (int guard = 0; guard < 3; guard++)
        {
            s = s.Trim();
            // The length check keeps a lone quote character intact. Substring drops only the outer
            // quotes and does not unescape the inside.
            if (s.StartsWith("\"") && s.EndsWith("\"") && s.Length >= 2)
            {
                s = s.Substring(1, s.Length - 2);
                continue;
            }
            if (s.StartsWith("{"))
            {
                Newtonsoft.Json.Linq.JToken data = null;
                try { data = Newtonsoft.Json.Linq.JObject.Parse(s)["data"]; } catch (Exception) { }
                // Invalid JSON, a missing data field or non-string data ends unwrapping with the
                // current text, so {"data":{...}} is returned whole.
                if (data == null || data.Type != Newtonsoft.Json.Linq.JTokenType.String) return s;
                s = (string)data;
                continue;
            }
            return s;
        }
        // After three passes, whatever remains is returned as is.
        return s;
    }

    [Serializable]
    public class TradeItem
    {
        public string id;
        public int star;
        public string instanceId;
        /// <summary>
        /// Defaults to 1 when the caller does not set it.
        /// </summary>
        public int num = 1;
    }

    [Serializable]
    public class TradeReq
    {
        public int kind;//0=预览 1=提交
        public int biz;//1=出售 2=拆解
        public string reqId;
        public List<TradeItem> items;
    }

    /// <summary>单项报价：id=物品id、num=数量、星级及对应金币/legend。</summary>
    [Serializable]
    public class TradeQuote
    {
        public string id;
        public int num;
        public int star;
        public long gold;
        public long legend;
        public int unknown;
        public string reason;//报价说明
    }

    [Serializable]
    public class TradeResp
    {
        public int ok;
        public int kind;
        public int biz;
        public string reqId;
        public List<TradeQuote> quotes;
        public long gold;
        public long legend;
        public int count;
        public long logId;
    }
}
