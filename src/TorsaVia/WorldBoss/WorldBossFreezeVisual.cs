/*
 * Lays a freeze animation over a battler while pinning its body sprite to the pose it had when
 * frozen, then plays a thaw animation and removes itself. Show adds or reuses the component, Begin
 * builds the overlay once from the visible body's bounds, LateUpdate picks frames by elapsed time,
 * and End switches to the thaw sequence. The same file holds a map NPC event that opens the
 * prelude talk, and a static headquarters menu that checks the online service's energy state
 * before offering its options. Receive sends the phase-two intro action, allowing only one request
 * at a time.
 */
using TorsaVia.WorldBoss;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaVia.WorldBoss
{
    /// <summary>
    /// 冰封期间在目标中心叠加冰封动画，同时保留木偶当前姿势。
    /// 结束时播放碎冰动画后移除。
    /// </summary>
    public sealed class WorldBossFreezeVisual : MonoBehaviour
    {
        SpriteRenderer image;
        WorldBossArtLayers art;
        float began;
        bool breaking;
        SpriteRenderer frozenBody;
        Sprite heldPose;

        /// <summary>
        /// A null target is ignored; an existing component is reused, so a second freeze restarts
        /// the timer instead of stacking another overlay.
        /// </summary>
        public static void Show(Battler target)
        {
            if (target == null) return;
            var visual = target.GetComponent<WorldBossFreezeVisual>();
            if (visual == null)
                visual = target.gameObject.AddComponent<WorldBossFreezeVisual>();
            visual.Begin();
        }

        void Begin()
        {
            art = WorldBossArtLayers.Load();
            // With art missing or not ready, no overlay is built and LateUpdate does nothing.
            if (art == null || !art.Ready) return;
            // The overlay layer is built only once per component; later Begin calls just refresh
            // the held pose and the start time.
            if (image == null)
            {
                var layer = new GameObject("WorldBossFreeze");
                layer.transform.SetParent(transform, false);
                image = layer.AddComponent<SpriteRenderer>();
                image.sharedMaterial = art.material;
                var body = WorldBossArtLayers.VisibleBody(
                    GetComponent<Battler>());
                image.sortingLayerID = body == null ? 0 : body.sortingLayerID;
                // The overlay shares the body's sorting layer two orders above it; without a body
                // it falls back to layer 0, order 25.
                image.sortingOrder = body == null ? 25 : body.sortingOrder + 2;
                // 覆盖木偶的实际显示范围，而非碰撞箱。
                var bounds = body != null ? body.bounds : new Bounds(
                    transform.position + Vector3.up * 0.5f, Vector3.one);
                // The bounds centre is converted into this transform's local space and offset
                // -0.02 on z.
                layer.transform.localPosition = transform.InverseTransformPoint(
                    bounds.center) + new Vector3(0f, 0f, -0.02f);
                float sourceSize = Mathf.Max(bounds.size.x, bounds.size.y);
                // The size is divided by the parent's largest absolute lossy scale, clamped to
                // 0.001 against division by zero. Example: bounds 1.5×3 and lossy scale 2 give 3 /
                // (0.75 × 2) = 2, floored at 0.5.
                float scale = Mathf.Max(0.001f, Mathf.Max(
                    Mathf.Abs(transform.lossyScale.x),
                    Mathf.Abs(transform.lossyScale.y)));
                layer.transform.localScale = Vector3.one *
                    Mathf.Max(0.5f, sourceSize / (0.75f * scale));
            }
            frozenBody = WorldBossArtLayers.VisibleBody(GetComponent<Battler>());
            // The sprite shown at freeze time is captured so LateUpdate can write it back every
            // frame.
            heldPose = frozenBody == null ? null : frozenBody.sprite;
            // Clearing breaking lets a freeze that arrives during the thaw restart the freeze
            // sequence.
            breaking = false; began = Time.time;
        }

        public void End()
        {
            // Repeated End calls during the thaw are ignored; if Begin never loaded art, the
            // component is removed at once.
            if (breaking) return;
            if (art == null) { Destroy(this); return; }
            breaking = true; began = Time.time;
        }

        /// <summary>
        /// Runs after the frame's Update calls, so the held pose written here replaces sprite
        /// changes made there.
        /// </summary>
        void LateUpdate()
        {
            if (image == null || art == null) return;
            if (!breaking && frozenBody != null && heldPose != null)
                frozenBody.sprite = heldPose;
            WbSpriteSequence seq = breaking ? art.thaw : art.freeze;
            image.sprite = seq.At(Time.time - began, false);
            // Once the thaw has run its full duration the component destroys itself, and OnDestroy
            // removes the overlay object.
            if (breaking && Time.time - began >= seq.Duration) Destroy(this);
        }

        void OnDestroy()
        {
            if (image != null) Destroy(image.gameObject);
        }
    }

    /// <summary>地图NPC入口。</summary>
    public sealed class WorldBossGuildAdmin : MonoBehaviour, I_Event
    {
        /// <summary>
        /// The done callback is called right after the talk is started, not when it finishes.
        /// </summary>
        public void ExcuteEvent(UnityEngine.Events.UnityAction done)
        {
            WorldBossPreludeScene.TalkAt(true, false, true);
            if (done != null) done();
        }
    }

    /// <summary>
    /// 总部行政NPC菜单：查看讨伐情报、领取讨伐用品、残念兑换与能量奖励。
    /// </summary>
    public static class WorldBossGuildPhaseTwo
    {
        /// <summary>
        /// Static flag that blocks a second Receive while one request is in flight.
        /// </summary>
        static bool working;

        public static void Open()
        {
            var service = WorldBossOnlineServices.Current;
            var game = GameManager.GetInstance();
            // Returns silently when the service is not live, energy is absent or not open (open !=
            // 1), or there is no GameManager.
            if (service == null || !service.Live
                || service.Energy?.open != 1 || game == null) return;
            if (!service.Energy.preludeUnlocked)
            {
                WorldBossPreludeScene.Message("请先向总部提交愤怒之残念。");
                return;
            }
            if (service.Energy.stage < 2)
            {
                WorldBossPreludeScene.Message("讨伐尚未开始，请先收集残念与能量。");
                return;
            }
            // The first visit in phase two shows the intro pages split on newlines, then calls
            // Receive.
            if (!service.Energy.phaseTwoIntroduced)
            {
                WorldBossPreludeScene.MessagePages(WorldBossPhaseTwoQuest
                    .Introduction(service.Energy).Split('\n'),
                    () => Receive(service));
                return;
            }
            // The info and Return options clear this pause themselves; the other options hand
            // control to their own flows without clearing it here.
            game.isPause = true;
            var opts = new System.Collections.Generic.List<ChoiceItem>();
            opts.Add(new ChoiceItem("查看讨伐情报", delegate {
                ChoicePanel.GetInstance().Close();
                var feature = UnityEngine.Object.FindObjectOfType<WorldBossFeature>();
                if (feature != null)
                    feature.OpenAtWorldBoss(delegate {
                        if (game != null) game.isPause = false; });
                else game.isPause = false;
            }));
            opts.Add(new ChoiceItem("领取讨伐用品", delegate { Receive(service); }));
            opts.Add(new ChoiceItem("残念兑换", delegate {
                WorldBossActivityRewardMenu.Exchange(service, true);
            }));
            opts.Add(new ChoiceItem("能量进度与奖励", delegate {
                WorldBossActivityRewardMenu.Open(service, null); }));
            opts.Add(new ChoiceItem("返回", delegate {
                ChoicePanel.GetInstance().Close();
                game.isPause = false;
            }));
            ChoicePanel.GetInstance().Open(opts);
        }

        /// <summary>
        /// async void, so every exception is caught inside, and working is reset in finally.
        /// </summary>
        static async void Receive(WorldBossOnlineServices service)
        {
            if (working || !service.Live) return;
            working = true;
            ChoicePanel.GetInstance().Close();
            try
            {
                // On success the message's callback reopens this menu; if the service went offline
                // meanwhile, the pause is simply cleared.
                await service.TestAction("phase2-intro");
                if (service.Live)
                    WorldBossPreludeScene.Message(service.Message +
                        "\n冒险指南“事件”已更新讨伐任务。",
                        () => Open());
                else { var game = GameManager.GetInstance(); if (game != null) game.isPause = false; }
            }
            catch(System.Exception ex)
            { var game = GameManager.GetInstance();
              // On failure the pause is cleared, and the innermost exception message is shown only
              // while the service is still live.
              if (game != null) game.isPause = false;
              if (service.Live)
                  WorldBossPreludeScene.Message(ex.GetBaseException().Message); }
            finally { working = false; }
        }
    }
}
