/*
 * Keeps one TCP connection to the game server and exchanges JSON frames, each sent as a 4-byte
 * big-endian body length, a one-byte marker and the UTF-8 body. Ordinary requests are serialized:
 * only one is in flight at a time and its response is matched by op code, with a priority queue
 * drained before the normal queue. Realtime ops skip that queue but share the write semaphore, and
 * each keeps at most one callback per op. A background receive loop routes pushes, responses and
 * realtime replies, and on exit cleans up and raises OnDisconnected. Callbacks go through
 * RaiseOnMain, and stream-identity and epoch checks drop work left over from a replaced
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace TorsaVia
{
    /// <summary>
    /// Construct on the main thread, because the field below captures
    /// SynchronizationContext.Current at construction; elsewhere it may be null and RaiseOnMain
    /// then runs callbacks inline.
    /// </summary>
    public class NetClient
    {
        private readonly SynchronizationContext _mainContext = SynchronizationContext.Current;

        /// <summary>
        /// A request waiting for the single in-flight slot; the payload stays unserialized until
        /// BuildMsg runs at send time, and Ticket is what CancelPending looks for.
        /// </summary>
        private class PendingReq
        {
            public int Op;
            public object Payload;
            public Action<NetMsg> Callback;
            public long Ticket;
        }

        /// <summary>
        /// _connectionLock guards the swap of _tcp/_stream/_cts/_connectionEpoch; _writeLock keeps
        /// frames from the queue path and the realtime path from interleaving bytes on the stream.
        /// </summary>
        private readonly object _connectionLock = new object();
        private readonly SemaphoreSlim _writeLock = new SemaphoreSlim(1, 1);
        private TcpClient _tcp;
        private NetworkStream _stream;
        /// <summary>
        /// Bumped on every successful connect and every cleanup; posted disconnect callbacks
        /// compare against it so they go quiet once a newer connection exists.
        /// </summary>
        private long _connectionEpoch;
        private CancellationTokenSource _cts;
        private volatile bool _connected;

        // 普通请求串行（镜像服务端每连接一个请求队列）
        private readonly object _queueLock = new object();
        private readonly Queue<PendingReq> _pendingQueue = new Queue<PendingReq>();
        private readonly Queue<PendingReq> _priorityQueue = new Queue<PendingReq>();
        /// <summary>
        /// These three describe the in-flight request; a null _pendingCallback means the slot is
        /// free. Responses are matched to it by op only, not by ticket.
        /// </summary>
        private int _pendingOp;
        private Action<NetMsg> _pendingCallback;
        private long _pendingTicket;
        /// <summary>
        /// Pre-incremented, so the first ticket is 1 and 0 can mean "nothing sent".
        /// </summary>
        private long _ticketSeq;
        private int _staleOp;             // 已超时请求的 op；延迟响应在该 op 再入队时精确丢弃
        private DateTime _staleOpAt = DateTime.MinValue; // 超时时间；仅短窗口内可安全丢弃同 op 的较新响应
        private const double StaleDropWindowSec = 30;

        /// <summary>
        /// False only while op is the timed-out op and fewer than 30 s have passed, since a retry's
        /// response in that window could be dropped as the stale one. Example: timed out at t=0,
        /// asked at t=10 gives false, at t=30 gives true; any other op gives true.
        /// </summary>
        internal bool CanRetryTimedOutRequest(int op)
        {
            lock (_queueLock)
            {
                return _staleOp != op || (DateTime.UtcNow - _staleOpAt).TotalSeconds >= StaleDropWindowSec;
            }
        }

        // 即时通道（替身、战斗快照）独立队列，但不能与普通请求同时写同一条 TCP 流。
        private bool _realtimeWriting;
        private readonly Queue<NetMsg> _realtimeQueue = new Queue<NetMsg>();
        private readonly Dictionary<int, Action<NetMsg>> _realtimeCb = new Dictionary<int, Action<NetMsg>>();
        private static readonly int[] _realtimeOps = { (int)OpCode.PetSet, (int)OpCode.HunterPetSet, (int)OpCode.EquipSet, (int)OpCode.BattleSync, (int)OpCode.PetSpeedSet };

        /// <summary>
        /// Linear scan; the list has five entries.
        /// </summary>
        public static bool IsRealtimeOp(int op)
        {
            for (int i = 0; i < _realtimeOps.Length; i++)
            {
                if (_realtimeOps[i] == op) return true;
            }
            return false;
        }

        public bool Connected => _connected;

        // 自己主动关闭（ForceClose / DisconnectAsync）后一般不自动重连；
        // 但顶号（9001）例外——见管理器里的 OnDisconnected 处理。
        private volatile bool _manualClose;
        public bool IsManualClose => _manualClose;
        internal volatile bool KickedByServer;
        // 主线程正阻塞等回包（退出前同步上传）：投递到主线程的回调（回包、排队请求的发送）这时就地执行。
        internal volatile bool MainThreadWaiting;

        public event Action<NetMsg> OnServerPush;
        public event Action OnDisconnected;

        // 单次 TCP 连接上限。同步 connect() 在 SYN 不通时默认要等很久，
        // 所以绝不能裸调同步 Connect，必须 BeginConnect + WaitOne(ms) 自己卡上限。
        public const int ConnectTimeoutMs = 8000;

        // 首次尝试失败后的额外重试次数。上层（Preload）也可能单独重试，这里 1 足够。
        public const int ConnectRetryCount = 1;

        /// <summary>
        /// 最近一次收到的服务器推送（op ≥ 9000）绝对时间（Unix 毫秒；0=本轮客户端没收到过推送）。
        /// 用来与「最后回包」对比，区分网络通信正常但推送没到，还是连接真的失联。
        /// 【线程安全】由后台接收线程通过 Interlocked 写入，主线程读取。
        /// </summary>
        public static long LastPushWireUtcMs;

        /// <summary>
        /// 连接服务器：任务线程里 BeginConnect + WaitOne(ConnectTimeoutMs) 自己卡上限，
        /// 主线程不摸阻塞 socket，失败时打日志说明原因与耗时。
        /// </summary>
        public async Task<bool> ConnectAsync(string host, int port)
        {
            // Returns true without comparing host or port with the current connection.
            if (_connected) return true;

            // With ConnectRetryCount = 1 there are at most two attempts, so the worst case is
            // about 8000 + 500 + 8000 ms.
            for (int attempt = 0; attempt <= ConnectRetryCount; attempt++)
            {
                if (attempt > 0)
                {
                    Debug.Log($"[Net] 连接 {host}:{port} 重试第 {attempt} 次 ...");
                    await Task.Delay(500);  // 上层 Preload 自己也带退避，这里短点
                    // Another caller may have connected during the delay.
                    if (_connected) return true;
                }

                if (await TryConnectOnceAsync(host, port))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// 重要：TcpClient.BeginConnect 开始连接、而 WaitOne 超时时 OS 的连接并不会被取消，
        ///   所以失败/超时分支一律 Close 一下，避免半成品连接残留。
        /// </summary>
        private async Task<bool> TryConnectOnceAsync(string host, int port)
        {
            var sw = System.Diagnostics.Stopwatch.StartNew();
            string err = "";

            // NoDelay turns off Nagle so small request frames leave immediately.
            var tcp = new TcpClient { NoDelay = true };
            // Runs the blocking WaitOne on a pool thread; err is written inside the lambda and
            // read after the await.
            bool ok = await Task.Run(() =>
            {
                try
                {
                    IAsyncResult ar = tcp.BeginConnect(host, port, null, null);
                    // A timeout returns false with err still empty; the failure branch below fills
                    // in the timeout text.
                    if (!ar.AsyncWaitHandle.WaitOne(ConnectTimeoutMs))
                        return false;
                    tcp.EndConnect(ar);
                    return true;
                }
                catch (SocketException se)
                {
                    err = $"SocketException {se.SocketErrorCode}({(int)se.SocketErrorCode}) {se.Message}"
                        + "（常见：10061=连接被拒绝 服务器没开/端口不对；10060=超时；"
                        + "10065=主机不可达 网络/防火墙；11001=找不到主机 地址写错）";
                    return false;
                }
                catch (Exception e) { err = $"{e.GetType().Name}: {e.Message}"; return false; }
            });

            if (!ok)
            {
                if (string.IsNullOrEmpty(err))
                    err = $"超时（{ConnectTimeoutMs} ms 内没连上）";
                try { tcp.Close(); } catch { }
                Debug.LogWarning($"[Net] 连接 {host}:{port} 失败（耗时 {sw.ElapsedMilliseconds} ms）→ {err}");
                return false;
            }

            try
            {
                // Reset before the connection is published, so a fresh connection starts without
                // an earlier close or kick flag.
                _manualClose = false;
                KickedByServer = false;
                NetworkStream owner = tcp.GetStream();
                lock (_connectionLock)
                {
                    _tcp = tcp;
                    _stream = owner;
                    _cts = new CancellationTokenSource();
                    // Invalidates disconnect broadcasts already posted for the previous
                    // connection.
                    _connectionEpoch++;
                    // 必须在接收线程启动前发布为已连接；否则服务器首包可能被尚未更新的 _connected 丢弃。
                    _connected = true;
                }
                // The loop is bound to this stream object and stops once _stream points elsewhere;
                // it is not awaited.
                _ = Task.Run(() => ReceiveLoopAsync(owner));
                Debug.Log($"[Net] 连接 {host}:{port} 成功（耗时 {sw.ElapsedMilliseconds} ms）");
                return true;
            }
            catch (Exception e)
            {
                err = $"{e.GetType().Name}: {e.Message}";
                try { tcp.Close(); } catch { }
                // Clears shared connection state and fails waiting request and realtime callbacks
                // with code -1.
                try { CleanupSocket(); } catch { }
                Debug.LogWarning($"[Net] 连接 {host}:{port} 建流失败（耗时 {sw.ElapsedMilliseconds} ms）→ {err}");
                return false;
            }
        }

        // ★本地发送串行化：镜像服务端每连接一个队列。
        // 队列空闲时立即发；否则入队，响应回来后自动发下一条。
        public void Send(int op, object payload, Action<NetMsg> onResponse)
            => SendTracked(op, payload, onResponse);

        /// <summary>
        /// Returns the ticket to pass to CancelPending, or 0 when not connected.
        /// </summary>
        public long SendTracked(int op, object payload, Action<NetMsg> onResponse)
            => SendTracked(op, payload, onResponse, false);

        public long SendTracked(int op, object payload, Action<NetMsg> onResponse, bool priority)
        {
            // Nothing is queued; the callback still fires, on the main thread, with code -1.
            if (!_connected)
            {
                RaiseOnMain(() => onResponse?.Invoke(new NetMsg { op = op, code = -1, msg = "未连接服务器" }));
                return 0;
            }

            bool sendNow;
            long ticket;
            lock (_queueLock)
            {
                ticket = ++_ticketSeq;
                // A request with a different op clears the stale mark, since only a same-op
                // response can be mistaken for the timed-out one.
                if (_staleOp != 0 && _staleOp != op) _staleOp = 0;
                // Sends at once only when nothing is in flight and both queues are empty, so
                // earlier queued requests keep their place ahead of new ones.
                if (_pendingCallback == null && _pendingQueue.Count == 0 && _priorityQueue.Count == 0)
                {
                    _pendingOp = op;
                    _pendingCallback = onResponse;
                    _pendingTicket = ticket;
                    sendNow = true;
                }
                else
                {
                    var req = new PendingReq { Op = op, Payload = payload, Callback = onResponse, Ticket = ticket };
                    if (priority)
                        _priorityQueue.Enqueue(req);
                    else
                        _pendingQueue.Enqueue(req);
                    sendNow = false;
                }
            }
            // Started outside the lock and not awaited; the response comes back through the
            // receive loop.
            if (sendNow) _ = WriteFrameAsync(BuildMsg(op, payload));
            return ticket;
        }

        // 超时后不能让已离队的老回调 + 下一个队列请求回调在本机并发穿插：完整丢弃这条
        // 延迟帧，只要求调用方串行重试，用新的 ticket 重发同一个只读请求。
        public bool CancelPending(long ticket, string reason)
        {
            // An in-flight ticket frees the slot and marks its op stale with a timestamp so the
            // late response is dropped; a queued ticket is just removed. The cancelled callback is
            // never invoked. Returns true only in the in-flight case.
            bool active = false;
            bool queuedRemoved = false;
            lock (_queueLock)
            {
                if (ticket != 0 && _pendingTicket == ticket && _pendingCallback != null)
                {
                    _staleOp = _pendingOp;
                    _staleOpAt = DateTime.UtcNow;
                    _pendingCallback = null;
                    _pendingOp = 0;
                    _pendingTicket = 0;
                    active = true;
                }
                else if (ticket != 0)
                {
                    queuedRemoved = RemoveQueuedByTicket(_pendingQueue, ticket)
                        | RemoveQueuedByTicket(_priorityQueue, ticket);
                }
            }
            // After a queued removal the slot may still be busy, in which case
            // TrySendNextFromQueue does nothing.
            if (active || queuedRemoved) TrySendNextFromQueue();
            return active;
        }

        /// <summary>
        /// Rotates the queue once, re-enqueuing everything but the first match, so order is kept.
        /// Example: tickets [5,7,9] minus 7 leaves [5,9].
        /// </summary>
        private static bool RemoveQueuedByTicket(Queue<PendingReq> q, long ticket)
        {
            if (q.Count == 0) return false;
            int count = q.Count;
            bool removed = false;
            for (int i = 0; i < count; i++)
            {
                PendingReq req = q.Dequeue();
                if (!removed && req.Ticket == ticket) { removed = true; continue; }
                q.Enqueue(req);
            }
            return removed;
        }

        /// <summary>
        /// A string payload is used verbatim as data, null becomes "", and anything else goes
        /// through JsonUtility, which serializes only Unity-serializable fields.
        /// </summary>
        private static NetMsg BuildMsg(int op, object payload)
        {
            // 已编码好的字符串直接放进 data；对象交给 JsonUtility
            return new NetMsg
            {
                op = op,
                data = payload == null ? "" : (payload is string s ? s : JsonUtility.ToJson(payload))
            };
        }

        // 即时更新通道（替身等）不走请求队列 —— 镜像服务端的即时直发私有队列。
        // 必须带响应回调：服务端对前置校验失败的即时请求也会回 NullResult（带 code/msg），
        // 不收的话客户端无处知晓，上层会长期卡在「处理中」。
        public void SendRealtime(int op, object payload, Action<NetMsg> onResponse = null)
        {
            if (!_connected) { RaiseOnMain(() => onResponse?.Invoke(new NetMsg { op = op, code = -1, msg = "未连接服务器" })); return; }
            // One callback per op: sending the same op again before its reply replaces the earlier
            // callback, and the first reply to arrive takes and removes the newer one.
            if (onResponse != null) lock (_queueLock) _realtimeCb[op] = onResponse;
            lock (_queueLock)
            {
                _realtimeQueue.Enqueue(BuildMsg(op, payload));
                // A drain loop is already running and will pick this message up.
                if (_realtimeWriting) return;
                _realtimeWriting = true;
            }
            _ = DrainRealtimeAsync();
        }

        /// <summary>
        /// Awaits each write so realtime frames leave in order; the flag is cleared under the same
        /// lock as the empty check, so a message enqueued by SendRealtime always has a running
        /// drainer.
        /// </summary>
        private async Task DrainRealtimeAsync()
        {
            while (true)
            {
                NetMsg msg;
                lock (_queueLock)
                {
                    if (_realtimeQueue.Count == 0)
                    {
                        _realtimeWriting = false;
                        break;
                    }
                    msg = _realtimeQueue.Dequeue();
                }
                await WriteFrameAsync(msg);
            }
        }

        /// <summary>等一条响应回来后，发送下一条排队的请求（优先队列先出）</summary>
        private void TrySendNextFromQueue()
        {
            NetworkStream queuedOwner;
            PendingReq req;
            PendingReq next = null;
            lock (_queueLock)
            {
                // Acts only when the slot is free and the connection is up; the slot is claimed
                // under the lock before the write is posted.
                if (_pendingCallback == null && _connected)
                {
                    if (_priorityQueue.Count > 0 || _pendingQueue.Count > 0)
                    {
                        // Priority requests always go before normal ones.
                        next = _priorityQueue.Count > 0 ? _priorityQueue.Dequeue() : _pendingQueue.Dequeue();
                        _pendingOp = next.Op;
                        _pendingCallback = next.Callback;
                        _pendingTicket = next.Ticket;
                    }
                }
            }
            if (next != null)
            {
                req = next;
                // Captures the current stream; the posted write is skipped if a reconnect replaced
                // the stream before the main thread runs it.
                queuedOwner = _stream;
                RaiseOnMain(() =>
                {
                    if (ReferenceEquals(_stream, queuedOwner))
                        _ = WriteFrameAsync(BuildMsg(req.Op, req.Payload));
                });
            }
        }

        /// <summary>
        /// Collects callbacks under the lock and invokes them outside it via RaiseOnMain. Each gets
        /// code -1 with failedOp, the op of the in-flight request, including queued ones with other
        /// ops.
        /// </summary>
        private void FlushPendingFail(string reason)
        {
            int failedOp;
            List<Action<NetMsg>> cbs = new List<Action<NetMsg>>();
            lock (_queueLock)
            {
                failedOp = _pendingOp;
                if (_pendingCallback != null) cbs.Add(_pendingCallback);
                _pendingCallback = null;
                while (_priorityQueue.Count > 0) cbs.Add(_priorityQueue.Dequeue().Callback);
                while (_pendingQueue.Count > 0) cbs.Add(_pendingQueue.Dequeue().Callback);
            }
            foreach (var cb in cbs)
            {
                if (cb != null)
                    RaiseOnMain(() => cb?.Invoke(new NetMsg { op = failedOp, code = -1, msg = reason }));
            }
        }

        /// <summary>
        /// Marks the close as manual so the receive loop does not broadcast OnDisconnected, and
        /// tries a Logout frame before tearing down; write errors are ignored.
        /// </summary>
        public async Task DisconnectAsync()
        {
            if (!_connected) return;
            _manualClose = true;
            try
            {
                _cts?.Cancel();
                _cts = null;
                // _connected is still true here, so WriteFrameAsync does write the frame.
                await WriteFrameAsync(new NetMsg { op = (int)OpCode.Logout });
            }
            catch { }
            CleanupSocket();
        }

        /// <summary>
        /// 立即关闭 TCP 连接（不等服务端回包）。
        /// 角色登录时必须调用：否则会以「旧 PlayerId 的登录连接」常驻作为在线身份。
        /// </summary>
        public void ForceClose()
        {
            _manualClose = true;  // 主动断开 → 抑制后台接收线程的断线广播
            CleanupSocket();
        }

        /// <summary>
        /// 用户主观重连时调用：如果底层 socket 还以为自己连着（客户端没收到服务器的 FIN/RST，
        /// 多发生于玩家拔网线、挂起、ANR），强制掐掉它，让后续的重连提示是真话。
        /// 原本已连着时额外广播 OnDisconnected；本来就断开的只做清理。
        /// </summary>
        public void AbortDeadConnection()
        {
            // Read before CleanupSocket, which sets _connected to false.
            bool wasConnected = _connected;
            _manualClose = false;
            // The receive loop's own cleanup then sees _stream changed and returns false, so only
            // the broadcast below fires.
            CleanupSocket();
            if (wasConnected)
            {
                // AbortDeadConnection 是用户主观主动断（点「重连」/「立即重试」），
                // 此处强制广播 OnDisconnected，让 UINetStatus 切 Offline、banner 显示。
                // 否则用户拔网线后 socket 仍 zombie，banner 会一直停在「重试中」。
                long closedEpoch = Interlocked.Read(ref _connectionEpoch);
                RaiseOnMain(() =>
                {
                    if (!_connected && Interlocked.Read(ref _connectionEpoch) == closedEpoch)
                    {
                        try { OnDisconnected?.Invoke(); } catch { }
                    }
                });
            }
        }

        /// <summary>
        /// 进程退出路径使用：同步写 Logout，不依赖 Unity 协程。
        /// 调用方需已关闭接收线程（防止同时读写同一 socket 损坏帧）。
        ///
        /// 关键：必须尽量等数据真正送达服务端，再 ForceClose。
        /// 退出路径常被强制终止（用户结束任务 / 进程树被杀 / Android Process.killProcess），
        /// 那时既跑不完 OnApplicationQuit、也不会触发 socket Close —— TCP 链接会以
        /// 「半开」状态残留在服务端，玩家在线状态也就迟迟不会变下线。
        /// </summary>
        public void SendLogoutSync()
        {
            // Writes directly on the calling thread without _writeLock.
            if (!_connected || _stream == null) return;
            try
            {
                byte[] body = System.Text.Encoding.UTF8.GetBytes(JsonUtility.ToJson(new NetMsg { op = (int)OpCode.Logout }));
                // Big-endian length of the body only; the marker byte is not counted. Example: a
                // 300-byte body gives 00 00 01 2C.
                byte[] lenBuf = { (byte)(body.Length >> 24), (byte)(body.Length >> 16), (byte)(body.Length >> 8), (byte)body.Length };
                _stream.Write(lenBuf, 0, 4);
                _stream.Write(new byte[] { 1 }, 0, 1);
                _stream.Write(body, 0, body.Length);
                _stream.Flush();
            }
            catch { }
        }

        /// <summary>
        /// If data arrives as a JSON object or array, it is re-serialized to a compact string so
        /// NetMsg.data stays a string. Example: {"data":{"a":1}} yields data {"a":1}. Null msg and
        /// data become "".
        /// </summary>
        private static NetMsg ParseEnvelope(string json)
        {
            var jo = JObject.Parse(json);
            JToken dataToken = jo["data"];
            if (dataToken != null && dataToken.Type != JTokenType.String && dataToken.Type != JTokenType.Null)
                jo["data"] = dataToken.ToString(Formatting.None);
            var msg = jo.ToObject<NetMsg>();
            if (msg != null)
            {
                if (msg.msg == null) msg.msg = "";
                if (msg.data == null) msg.data = "";
            }
            return msg;
        }

        private async Task ReceiveLoopAsync(NetworkStream owner)
        {
            try
            {
                byte[] lenBuf = new byte[4];
                // Stops when the client disconnects or a newer connection replaces this stream.
                while (_connected && ReferenceEquals(_stream, owner))
                {
                    // ReadExactlyAsync 在连接断开时会从阻塞状态抛 ObjectDisposedException
                    // 或返回 false；外层即可结束循环触发 OnDisconnected
                    if (!await ReadExactlyAsync(owner, lenBuf, 0, 4)) break;
                    int bodyLen = (lenBuf[0] << 24) | (lenBuf[1] << 16) | (lenBuf[2] << 8) | lenBuf[3];
                    // 8388608 is 8 MiB; zero or negative lengths, which arise when the high bit is
                    // set, are rejected too.
                    if (bodyLen <= 0 || bodyLen > 8388608)
                    {
                        UnityEngine.Debug.LogError("[Net] 帧体超过上限，断开重连：bodyLen=" + bodyLen + "（上限 " + 8388608 + "；= 服务端消息过大，或本客户端版本过旧）");
                        break;
                    }

                    // One extra byte for the marker that precedes the JSON; decoding starts at
                    // offset 1.
                    byte[] body = new byte[bodyLen + 1];
                    if (!await ReadExactlyAsync(owner, body, 0, body.Length)) break;
                    // The stream may have been replaced while this read was waiting.
                    if (!ReferenceEquals(_stream, owner)) break;
                    string json = System.Text.Encoding.UTF8.GetString(body, 1, bodyLen);
                    var msg = ParseEnvelope(json);
                    if (msg == null) continue;

                    if (msg.op >= 9000)
                    {
                        // 9xxx = 服务端主动推送
                        if (msg.op == 9001) KickedByServer = true;  // 标记被顶号，避免 Logout 流程覆盖
                        // Interlocked because this static is written here and read on the main
                        // thread.
                        Interlocked.Exchange(ref LastPushWireUtcMs, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
                        NetMsg push = msg;
                        RaiseOnMain(() =>
                        {
                            if (ReferenceEquals(_stream, owner)) OnServerPush?.Invoke(push);
                        });
                    }
                    else if (msg.op == _pendingOp)
                    {
                        // 响应普通请求：回调 + 发下一条排队
                        Action<NetMsg> cb;
                        // _pendingOp is compared outside the lock; the decision is then made under
                        // it.
                        bool staleDropped = false;
                        lock (_queueLock)
                        {
                            // 已超时的老请求的响应：同 op 的老回调在途，丢弃以免串给后续请求；
                            // 30 秒后的下一次合法同 op 请求仍可正常收到回复。
                            if (_staleOp == msg.op && _pendingCallback != null
                                && (DateTime.UtcNow - _staleOpAt).TotalSeconds < StaleDropWindowSec)
                            { _staleOp = 0; staleDropped = true; cb = null; }
                            else
                            {
                                cb = _pendingCallback;
                                _pendingCallback = null;
                                _pendingTicket = 0;
                            }
                        }
                        // A dropped stale response does not advance the queue: the newer same-op
                        // request stays in flight for its own reply.
                        if (!staleDropped)
                        {
                            RaiseOnMain(() =>
                            {
                                if (ReferenceEquals(_stream, owner)) cb?.Invoke(msg);
                            });
                            // Both the callback and the next write go through RaiseOnMain, so on
                            // the main thread the callback is posted ahead of the next request's
                            // write.
                            TrySendNextFromQueue();
                        }
                    }
                    else if (IsRealtimeOp(msg.op))
                    {
                        // 响应「即时请求」：回调 + 清理登记（单发、不参与队列）
                        NetMsg m = msg;
                        // The registration is removed when its reply arrives, so each reply
                        // reaches at most one callback.
                        Action<NetMsg> rcb = null;
                        lock (_queueLock)
                        {
                            if (_realtimeCb.TryGetValue(m.op, out rcb)) _realtimeCb.Remove(m.op);
                        }
                        if (rcb != null) RaiseOnMain(() =>
                        {
                            if (ReferenceEquals(_stream, owner)) rcb(m);
                        });
                    }
                    else if (msg.op == (int)OpCode.FriendSyncResult || msg.op == (int)OpCode.PveTeamSyncResult)
                    {
                        // These sync results have ops below 9000 but are delivered as pushes.
                        NetMsg push = msg;
                        RaiseOnMain(() =>
                        {
                            if (ReferenceEquals(_stream, owner)) OnServerPush?.Invoke(push);
                        });
                    }
                    // 其它 op 的延迟响应（请求已被取消）直接丢弃
                }
            }
            catch (Exception) { }
            finally
            {
                // 只有主动断开（Disconnect/ForceClose）时跳过广播；
                // socket 异常断开是用户感知的「连接断开」现象之一，必须广播让 UINetStatus 切到 Offline。
                bool shouldBroadcast = _connected && !_manualClose;
                // shouldBroadcast is taken before cleanup sets _connected to false.
                // CleanupSocket(owner) returns false if another path already cleaned up, so a
                // disconnect is broadcast at most once per connection.
                if (CleanupSocket(owner) && shouldBroadcast)
                {
                    long closedEpoch = Interlocked.Read(ref _connectionEpoch);
                    RaiseOnMain(() =>
                    {
                        if (!_connected && Interlocked.Read(ref _connectionEpoch) == closedEpoch)
                        {
                            OnDisconnected?.Invoke();
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Loops over partial reads; a 0-byte read means the peer closed, and the method returns
        /// false.
        /// </summary>
        private static async Task<bool> ReadExactlyAsync(NetworkStream owner, byte[] buf, int offset, int count)
        {
            int read = 0;
            while (read < count)
            {
                int r = await owner.ReadAsync(buf, offset + read, count - read);
                if (r <= 0) return false;
                read += r;
            }
            return true;
        }

        /// <summary>
        /// The stream is captured before waiting on the lock; after acquiring it, the frame is
        /// dropped if another stream has become current, so a frame meant for an old connection is
        /// never written to a new one.
        /// </summary>
        private async Task WriteFrameAsync(NetMsg msg)
        {
            NetworkStream owner = _stream;
            await _writeLock.WaitAsync();
            try
            {
                if (!_connected || _stream == null) return;
            if (owner == null || !ReferenceEquals(_stream, owner) || !_connected) return;  // 读循环已清理，避免对 Disposed 的流写入抛错
            // 服务端期望协议体为 UTF8 JSON（外层由服务端解包）
            byte[] body = System.Text.Encoding.UTF8.GetBytes(
                JsonConvert.SerializeObject(msg));

            // Same framing as SendLogoutSync, but the body here comes from Newtonsoft's
            // JsonConvert.
            byte[] lenBuf = { (byte)(body.Length >> 24), (byte)(body.Length >> 16), (byte)(body.Length >> 8), (byte)body.Length };
            await owner.WriteAsync(lenBuf, 0, 4);
            await owner.WriteAsync(new byte[] { 1 }, 0, 1);
            await owner.WriteAsync(body, 0, body.Length);
            }
            finally
            {
                // Released in finally so a failed write does not block every later frame.
                _writeLock.Release();
            }
        }

        /// <summary>
        /// With no owner, cleanup is unconditional; with an owner, it runs only if that stream is
        /// still current. Both flush methods take _queueLock while _connectionLock is held, so
        /// locks are taken in that order.
        /// </summary>
        private bool CleanupSocket(NetworkStream owner = null)
        {
            lock (_connectionLock)
            {
                if (owner != null && !ReferenceEquals(_stream, owner)) return false;
                _connectionEpoch++;
                _connected = false;
                try { _cts?.Cancel(); } catch { }
                try { _stream?.Dispose(); } catch { }
                try { _tcp?.Dispose(); } catch { }
                _stream = null;
                _tcp = null;
                FlushPendingFail("连接已断开");
                FlushRealtimeFail("连接已断开");
                return true;
            }
        }

        /// <summary>
        /// Drops unsent realtime frames and fails each registered callback with code -1 and its own
        /// op.
        /// </summary>
        private void FlushRealtimeFail(string reason)
        {
            var cbs = new List<KeyValuePair<int, Action<NetMsg>>>();
            lock (_queueLock)
            {
                _realtimeQueue.Clear();
                _realtimeWriting = false;
                foreach (var kv in _realtimeCb) cbs.Add(kv);
                _realtimeCb.Clear();
            }
            foreach (var kv in cbs)
            {
                if (kv.Value != null)
                {
                    Action<NetMsg> cb = kv.Value; int op = kv.Key;
                    RaiseOnMain(() => cb(new NetMsg { op = op, code = -1, msg = reason }));
                }
            }
        }

        /// <summary>
        /// Posts to the main context only when called off it; runs inline on the main thread, when
        /// no context was captured, or while MainThreadWaiting is set, since a posted action would
        /// not run while the main thread is blocked.
        /// </summary>
        private void RaiseOnMain(Action action)
        {
            if (_mainContext != null && SynchronizationContext.Current != _mainContext && !MainThreadWaiting)
            {
                _mainContext.Post(_ => action(), null);
                return;
            }
            action();
        }
    }
}
