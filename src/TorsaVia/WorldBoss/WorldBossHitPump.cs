/*
 * Sends queued damage hits to the server one at a time in sequence order, accepting each
 * acknowledgement only when its cumulative session damage agrees with the ledger's confirmed
 * total. Add validates a hit, records it in the ledger and queues it, starting Pump when idle.
 * Pump sends the queue head through Send, checks the result, then confirms and dequeues it. When a
 * request fails, Send asks the server for reconnect state to decide whether the hit already
 * landed, can be resent once, or cannot be reconciled. Recover resumes after an outside reconnect.
 * Failures set Error and mark the ledger uncertain, which stops further reporting.
 * WorldBossHunterVisual supplies the player's display name, map sprites and a nameplate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using ILRuntime.Runtime.Enviorment;

namespace TorsaVia.WorldBoss
{
    /// <summary>串行上报伤害；每次使用服务端ack的累计值校准。</summary>
    public sealed class WorldBossHitPump
    {
        /// <summary>
        /// seq is the per-session report number, and owner is the numeric prefix parsed from who.
        /// </summary>
        sealed class Hit
        {
            public int seq;
            public int round;
            public long damage;
            public long owner;
            public string who;
        }
        readonly WorldBossClient api;
        readonly WbBattleLedger ledger;
        /// <summary>
        /// Liveness check: once false, Add drops hits and Guard cancels the pump.
        /// </summary>
        readonly Func<bool> current;
        readonly Action<WbDamage> confirmed;
        readonly Queue<Hit> queue = new Queue<Hit>();
        /// <summary>
        /// Last sequence handed out. It starts at confirmedSequence, so with 5 already confirmed
        /// the next hit gets seq 6.
        /// </summary>
        int nextSeq;
        bool stopped;
        public string Error { get; private set; }
        /// <summary>
        /// True while hits are queued or a pump task is still running.
        /// </summary>
        public bool Pending { get { return queue.Count > 0 || !running.IsCompleted; } }
        Task running = Task.CompletedTask;

        public WorldBossHitPump(WorldBossClient wire, WbBattleLedger book,
            Func<bool> live, Action<WbDamage> accepted,
            int confirmedSequence = 0)
        {
            this.api = wire;
            this.ledger = book;
            this.current = live;
            this.confirmed = accepted;
            if (confirmedSequence < 0) throw new ArgumentOutOfRangeException(
                "confirmedSequence");
            nextSeq = confirmedSequence;
        }

        public void Add(int round, long damage, string who = null)
        {
            // Hits are dropped silently after Stop, when not live, when this client is not the
            // reporter, when the ledger is aborted, uncertain or ending, and for non-positive
            // damage.
            if (stopped || !current() || !ledger.Reporter
                || ledger.Aborted || ledger.Uncertain
                || ledger.EndAttempted || damage <= 0L) return;
            if (!ledger.AllowsRound(round))
            {
                Fail("伤害回合超出本场范围");
                return;
            }
            long owner = 0L;
            // who must start with a positive integer before its first colon: "12:x" gives owner
            // 12, while null, ":x", "a:x" and "0:x" all fail. split <= 0 covers both a missing
            // colon (-1) and a leading one (0).
            int split = who == null ? -1 : who.IndexOf(':');
            if (split <= 0 ||
                !long.TryParse(who.Substring(0, split), out owner)
                || owner <= 0L)
            {
                Fail("伤害单位未登记归属，请重新挑战");
                return;
            }
            // The damage enters the ledger when it is queued, before any server confirmation.
            ledger.AddDamage(damage);
            queue.Enqueue(new Hit { seq = ++nextSeq, round = round,
                damage = damage, owner = owner, who = who });
            // A running pump picks up new entries because its loop re-reads the queue count, so a
            // second pump is started only when the last one has finished.
            if (running.IsCompleted) running = Pump();
        }

        /// <summary>
        /// Example: reported 500, accepted 450 gives a tally correction of -50 for that unit.
        /// </summary>
        void Confirm(Hit hit, long accepted)
        {
            ledger.ConfirmHit(hit.round, hit.damage, accepted);
            // 服务端接受量与上报不同时，只修正该上报单位的积分差量
            if (accepted != hit.damage)
                BattleDamageTally.Correct(hit.who, accepted - hit.damage);
        }

        /// <summary>
        /// Returns the current pump task; hits added after it finishes start a new task this one
        /// does not cover.
        /// </summary>
        public Task Drain() { return running; }

        /// <summary>仅在服务端会话累计值与本场台账一致时继续补报。</summary>
        public void Recover(WbReconnect state)
        {
            Guard();
            // The session must match, and the server's acknowledged sequence must lie between 0
            // and the last assigned number.
            if (state == null || state.sessionId != ledger.SessionId ||
                state.ackedSeq < 0 || state.ackedSeq > nextSeq)
                throw new WbException(-3, "重连确认进度不符");
            if (queue.Count > 0)
            {
                Hit pending = queue.Peek();
                // The server already holds the queue head. Example: ledger 1000, pending 300,
                // server 1200, so 200 is confirmed as accepted.
                if (state.ackedSeq == pending.seq &&
                    state.confirmedDamage >= ledger.TotalDamage &&
                    state.confirmedDamage <= checked(
                        ledger.TotalDamage + pending.damage))
                {
                    Confirm(pending,
                        state.confirmedDamage - ledger.TotalDamage);
                    queue.Dequeue();
                    if (confirmed != null) confirmed(new WbDamage
                        { ackedSeq = pending.seq,
                          sessionDamage = state.confirmedDamage,
                          curHp = state.bossCurHp,
                          isKilled = state.bossCurHp <= 0L });
                }
                else if (state.ackedSeq != pending.seq - 1 ||
                    state.confirmedDamage != ledger.TotalDamage)
                    throw new WbException(-3, "重连伤害无法核对，未重复上报");
            }
            else if (state.ackedSeq != nextSeq ||
                state.confirmedDamage != ledger.TotalDamage)
                throw new WbException(-3, "重连累计伤害不一致");
            // Hits still queued cannot be resent to a session that is settled or cannot resume.
            if (queue.Count > 0 && (state.settled || state.canResume != true))
                throw new WbException(-3, "挑战已结束，剩余伤害未补报");
            ledger.ConfirmRecovery();
            Error = null;
            // Restarts reporting for the hits left in the queue.
            if (queue.Count > 0) running = Pump();
        }

        /// <summary>
        /// A request already in flight may still finish, but the Guard after it throws, so its
        /// result is never applied.
        /// </summary>
        public void Stop() { stopped = true; queue.Clear(); }

        void Guard()
        {
            // Pump swallows this cancellation silently, so a stopped or dead pump does not call
            // Fail.
            if (stopped || !current()) throw new OperationCanceledException();
        }

        /// <summary>
        /// Marking the ledger uncertain blocks every later Add.
        /// </summary>
        void Fail(string text)
        {
            Error = text;
            ledger.MarkUncertain();
        }

        async Task<WbDamage> Send(Hit hit)
        {
            // checked makes an overflow throw outside the try, so it reaches Pump and fails the
            // pump.
            long expected = checked(ledger.TotalDamage + hit.damage);
            try
            {
                return await api.Damage(ledger.SessionId,
                    hit.round, hit.damage, hit.seq, hit.owner);
            }
            catch(Exception error) when(!(error is WbException) ||
                ((WbException)error).Code < 0)
            {
                // 无论请求已送达或丢失，都用服务端累计值对齐，避免重复计同一击
                Guard();
                WbReconnect status = await api.Reconnect(ledger.SessionId);
                Guard();
                if (status.sessionId != ledger.SessionId) throw new WbException(-3,
                    "伤害回执会话不符");
                // The server already counted this seq: a duplicate result with 0 accepted is
                // built, and Pump derives the real accepted amount from the cumulative total.
                if (status.ackedSeq == hit.seq &&
                    status.confirmedDamage >= ledger.TotalDamage &&
                    status.confirmedDamage <= expected)
                    return new WbDamage { ackedSeq = hit.seq,
                        sessionDamage = status.confirmedDamage,
                        acceptedDamage = 0L, duplicated = true,
                        curHp = status.bossCurHp,
                        isKilled = status.bossCurHp <= 0L };
                // The server is one step behind with an unchanged total, so the same seq is resent
                // once; a failure of this resend is not caught here.
                if (status.ackedSeq == hit.seq - 1 &&
                    status.confirmedDamage == ledger.TotalDamage &&
                    !status.settled && status.canResume == true)
                    return await api.Damage(ledger.SessionId,
                        hit.round, hit.damage, hit.seq, hit.owner);
                throw new WbException(-3, "本次伤害结果无法核对，已停止补报，请查询个人记录");
            }
        }
        async Task Pump()
        {
            try
            {
                // The head is dequeued only after it is confirmed, so a failed hit stays first in
                // line for Recover.
                while (queue.Count > 0)
                {
                    Guard();
                    Hit hit = queue.Peek();
                    WbDamage result =
                        await Send(hit);
                    Guard();
                    // Example: ledger 1000, hit 300, result seq equal, session 1250 and not
                    // duplicated, so acceptedDamage must be exactly 250, and 0 if duplicated.
                    if (result == null || result.ackedSeq != hit.seq ||
                        result.sessionDamage < ledger.TotalDamage ||
                        result.sessionDamage > checked(
                            ledger.TotalDamage + hit.damage) ||
                        result.curHp < 0L ||
                        (!result.duplicated && result.acceptedDamage !=
                            result.sessionDamage - ledger.TotalDamage) ||
                        (result.duplicated &&
                            result.acceptedDamage != 0L))
                        throw new WbException(-3, "伤害确认数据不一致，已暂停本场结算");
                    Confirm(hit, result.sessionDamage - ledger.TotalDamage);
                    queue.Dequeue();
                    if (confirmed != null) confirmed(result);
                }
            }
            catch(OperationCanceledException) { }
            catch(Exception ex)
            {
                // Errors after Stop or loss of liveness are ignored; any other error sets Error
                // and marks the ledger uncertain.
                if (current() && !stopped) Fail(ex.GetBaseException().Message);
            }
        }
    }
    public static class WorldBossHunterVisual
    {
        public const string ActorId = "main1";
        public const string PlainName = "陆青鱼";
        public static string Name
        {
            get
            {
                // With a hotfix domain present, the name comes from a hotfix call; a null result
                // or an exception falls back to the plain name.
                ILRuntime.Runtime.Enviorment.AppDomain domain = HotfixBootstrap.Domain;
                if (domain != null)
                    try
                    { return domain.Invoke(
                        "GameHotfix.RainbowNameFeature", "BuildRainbow",
                        null, new object[] { PlainName }) as string ??
                        PlainName; }
                    catch (Exception ex)
                    { Debug.LogWarning(
                        "[WorldBoss] 玩家彩名方法不可用：" + ex.Message); }
                return PlainName;
            }
        }
        /// <summary>
        /// Ensures the hotfix-ready handler is subscribed only once.
        /// </summary>
        static bool listening;
        static readonly List<HeadNamePlate> labels =
            new List<HeadNamePlate>();

        static void RefreshLabels(int version)
        {
            // Iterates backwards so removing destroyed plates does not skip entries; the version
            // argument is unused.
            for (int i = labels.Count - 1; i >= 0; i--)
            {
                if (labels[i] == null) { labels.RemoveAt(i); continue; }
                labels[i].SetName(Name);
            }
        }

        public static ActorMoveSpriteSO Movement
        { get { return Resources.Load<ActorMoveSpriteSO>(
            "SO/ActorMoveSprite/main1"); } }
        public static Sprite MapSprite
        { get { return Movement != null && Movement.spriteArrDown != null &&
            Movement.spriteArrDown.Length > 0 ? Movement.spriteArrDown[0] :
            null; } }

        public static void Map(SpriteRenderer image)
        {
            image.sprite = MapSprite;
            image.transform.localScale = Vector3.one;
            image.sortingOrder = 20;
        }

        /// <summary>按现有移动方向和步伐源设置地图猎人定位图。</summary>
        public static void Walk(SpriteRenderer image, Vector3 direction, bool moving)
        {
            ActorMoveSpriteSO movement = Movement;
            if (image == null || movement == null) return;
            // Horizontal direction wins over vertical, and a zero vector falls back to the down
            // frames.
            Sprite[] frames = direction.x > 0f ? movement.spriteArrRight :
                direction.x < 0f ? movement.spriteArrLeft :
                direction.y > 0f ? movement.spriteArrUp : movement.spriteArrDown;
            if (frames == null || frames.Length == 0) return;
            // Frames advance at 7 per second: at 2.5 s, floor(17.5) = 17, and with 4 frames that
            // gives index 1; standing still shows frame 0.
            image.sprite = frames[moving ?
                Mathf.FloorToInt(Time.time * 7f) % frames.Length : 0];
        }

        public static void Label(GameObject root)
        {
            if (root == null) return;
            // An existing plate only has its name refreshed.
            var existing = root.transform.Find("PlayerNameplate");
            if (existing != null)
            {
                var current = existing.GetComponent<HeadNamePlate>();
                if (current != null) current.SetName(Name);
                return;
            }
            // 借用游戏资源时只读取组件并运行时实例化，不修改原版Prefab。
            var source = Resources.Load<GameObject>("Prefab/Player");
            if (source == null) { Debug.LogWarning(
                "[WorldBoss] Player名牌模板缺失"); return; }
            var textSource = source.transform.Find("HeadNameText");
            var backgroundSource = source.transform.Find("HeadName");
            var widthSource = source.GetComponent<HeadNamePlate>();
            if (textSource == null || backgroundSource == null ||
                widthSource == null) { Debug.LogWarning(
                "[WorldBoss] Player名牌组件不完整"); return; }
            var shell = new GameObject("PlayerNameplate");
            // The shell stays inactive while it is assembled and is activated only after its
            // fields and name are set, so the plate's enable-time code sees them filled.
            shell.SetActive(false);
            shell.transform.SetParent(root.transform, false);
            var background = UnityEngine.Object.Instantiate(
                backgroundSource.gameObject, shell.transform, false);
            background.name = backgroundSource.name;
            var text = UnityEngine.Object.Instantiate(
                textSource.gameObject, shell.transform, false);
            text.name = textSource.name;
            var plate = shell.AddComponent<HeadNamePlate>();
            plate.background = background.GetComponent<SpriteRenderer>();
            plate.calibChars = widthSource.calibChars;
            plate.extraWidth = widthSource.extraWidth;
            plate.SetName(Name);
            shell.SetActive(true);
            // Destroyed plates are pruned before this one is registered for refresh when the
            // hotfix becomes ready.
            labels.RemoveAll(delegate(HeadNamePlate item) {
                return item == null; });
            labels.Add(plate);
            if (!listening)
            {
                HotfixBootstrap.OnHotfixReady += RefreshLabels;
                listening = true;
            }
        }
    }
}
