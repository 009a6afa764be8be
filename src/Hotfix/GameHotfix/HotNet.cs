/*
 * Sends one request and hands the outcome to callbacks: ok gets the parsed data, failed gets a
 * message. Every return path calls one of the two.
 */
using System;
using Newtonsoft.Json.Linq;
using TorsaVia;

namespace GameHotfix
{
    /// <summary>窗口发的请求：NetManager.RequestAsync，回包 code 0 时把 data 交给 ok，否则把服务器的话给 failed。</summary>
    static class HotNet
    {
        public static async void Ask(int op, object body, Action<JObject> ok, Action<string> failed)
        {
            NetManager net = NetManager.Instance;
            if (net == null || !net.Connected) { failed("未连接服务器"); return; }
            NetMsg reply = null;
            // A JObject body is sent as compact JSON, any other body is passed as it is, and null
            // becomes "{}"; 8000 is the wait limit given to RequestAsync.
            try { reply = await net.RequestAsync(op, body is JObject jo ? jo.ToString(Newtonsoft.Json.Formatting.None) : body ?? "{}", 8000); }
            catch (Exception ex) { failed(ex.Message); return; }
            if (reply == null) { failed("无回包"); return; }
            if (reply.code != 0) { failed(string.IsNullOrEmpty(reply.msg) ? "失败（" + reply.code + "）" : reply.msg); return; }
            // Empty data becomes an empty object, so ok never receives null.
            ok(string.IsNullOrEmpty(reply.data) ? new JObject() : JObject.Parse(reply.data));
        }
    }
}
