/*
 * Draws the screen overlay for world boss and remnant battles: a status panel plus short labels
 * that float above battlers. Each frame Update picks the boss battler, filling the panel from the
 * world boss state or the remnant component, then ages and moves the floating labels. FloatText is
 * the static way in; it finds or adds this component on the battle manager's object and hands the
 * label to Add. EnsureUI builds the canvas once as a separate root object, which OnDestroy
 * removes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaVia.WorldBoss
{
    /// <summary>
    /// 世界BOSS与前置残影战斗的屏显，挂在 BattleManager 上：
    /// BOSS血量、回合与护盾属性、本回合破盾增益、本场有效伤害、最近一次命中结果，
    /// 以及单位头顶的文字飘字（属性不符、破盾、恢复量等）。
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class WorldBossBattleHud : MonoBehaviour
    {
        /// <summary>
        /// One floating label: its Text, the battler it follows, the last world position it was
        /// placed at, and its age in unscaled seconds.
        /// </summary>
        sealed class Floating
        {
            public Text text;
            public Battler target;
            /// <summary>
            /// Kept between frames so the label stays at its last spot once the target is gone.
            /// </summary>
            public Vector3 anchor;
            public float age;
        }

        const float FloatSeconds = 1.3f, FloatRise = .6f;
        GameObject root, panel;
        RectTransform surface;
        Text title, hpLabel, phase, benefit, damage, message;
        Image hpFill;
        Font font;
        readonly List<Floating> floats = new List<Floating>();

        /// <summary>在单位头顶飘一行提示文字。</summary>
        public static void FloatText(Battler target, string text)
        {
            if (target == null || string.IsNullOrEmpty(text)) return;
            BattleManager bm = BattleManager.GetInstance();
            if (bm == null) return;
            WorldBossBattleHud hud = bm.GetComponent<WorldBossBattleHud>();
            if (hud == null) hud = bm.gameObject.AddComponent<WorldBossBattleHud>();
            hud.Add(target, text);
        }

        void Awake() { EnsureUI(); }

        void EnsureUI()
        {
            // Runs once. Awake and Add both call it, and Add can come before Awake when the object
            // is inactive.
            if (root != null) return;
            font = Resources.Load<Font>("Fonts/FMM1_VonwaonBitmap-Regular") ?? Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            root = new GameObject("WorldBossBattleHud", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler));
            if (gameObject.scene.IsValid()) UnityEngine.SceneManagement.SceneManager.MoveGameObjectToScene(root, gameObject.scene);
            var canvas = root.GetComponent<Canvas>(); canvas.renderMode = RenderMode.ScreenSpaceOverlay; canvas.sortingOrder = 170;
            var scaler = root.GetComponent<CanvasScaler>(); scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            // All positions below are in 1920×1080 reference pixels. Expand scales the canvas so
            // the whole reference area fits the screen.
            scaler.referenceResolution = new Vector2(1920, 1080); scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;
            surface = root.GetComponent<RectTransform>();
            panel = Box(root.transform, "BossStatus", 24, 24, 640, 236, new Color(.03f, .03f, .05f, .78f));
            title = Label(panel.transform, 16, 10, 608, 38, 28);
            var bar = Box(panel.transform, "HpBar", 16, 52, 608, 26, new Color(.18f, .06f, .06f));
            hpFill = Box(bar.transform, "HpFill", 0, 0, 608, 26, new Color(.72f, .08f, .06f)).GetComponent<Image>();
            hpLabel = Label(panel.transform, 16, 52, 608, 26, 20); hpLabel.alignment = TextAnchor.MiddleCenter;
            phase = Label(panel.transform, 16, 84, 608, 30, 22);
            benefit = Label(panel.transform, 16, 114, 608, 56, 20);
            damage = Label(panel.transform, 16, 170, 608, 28, 22);
            message = Label(panel.transform, 16, 198, 608, 30, 20); message.color = new Color(.85f, .95f, 1f);
            // Starts hidden. Update shows it when a boss appears, and Add shows it for a label.
            root.SetActive(false);
        }

        void Update()
        {
            BattleManager bm = BattleManager.GetInstance();
            // A fixed world boss wins over a remnant. A missing manager or battler list gives
            // null, which hides the panel.
            Battler boss = bm?.battlers?.FirstOrDefault(WorldBossBattle.IsFixed) ?? bm?.battlers?.FirstOrDefault(WorldBossRemnant.IsRemnant);
            bool shown = boss != null && boss.gameObject.activeInHierarchy;
            // Showing happens at once, but hiding waits until no labels remain, so floating text
            // can finish after the boss leaves. The panel itself follows the boss directly.
            if (root.activeSelf != shown && (shown || floats.Count == 0)) root.SetActive(shown);
            panel.SetActive(shown);
            if (shown)
            {
                if (WorldBossBattle.IsFixed(boss)) ShowWorldBoss();
                else ShowRemnant(boss);
            }
            UpdateFloats(bm);
        }

        void ShowWorldBoss()
        {
            WorldBossMechanics mechanics = WorldBossBattle.Mechanics;
            WbBattleLedger ledger = WorldBossBattle.Ledger;
            // Without start data the maximum is 0, and SetHp draws an empty bar.
            long max = WorldBossBattle.StartData?.bossData?.maxHp ?? 0;
            SetHp(WorldBossBattle.DisplayName, WorldBossBattle.PresentedBossHp, max);
            int round = mechanics == null ? 0 : mechanics.Round;
            // Shield text appears only from round 1 on. For example, round 3 of 10 with a shield
            // up reads 第3回合／10 followed by the shield's property.
            phase.text = "第" + round + "回合" + (ledger.UnlimitedRounds ? "" : "／" + ledger.MaxRounds) + "　"
                + (mechanics == null || round < 1 ? "" : mechanics.Shield > 0
                    ? "护盾：" + StringUtil.GetAttackProperty(mechanics.Property) + "属性" : "护盾已击破");
            WorldBossRoundBenefits state = WorldBossBreakBenefits.State;
            // At most one extra line is added, in this priority: an extra action in progress, then
            // pending extra actions, then a pending barrage.
            string line = state == null || state.Kind == WbBreakBenefit.None ? "破盾增益：击破护盾后随机获得"
                : "破盾增益·" + WorldBossBreakBenefits.Describe(state.Kind);
            if (state != null && state.InExtraAction)
                line += "\n额外行动：" + (TeamBattleClient.FindByWho(state.ExtraActor)?.GetBattlerName() ?? "队友");
            else if (state != null && state.ExtraCount > 0) line += "\n待额外行动 " + state.ExtraCount + " 次";
            else if (state != null && state.BarragePending) line += "\n弹幕待触发：下一次攻击追加所有武器";
            benefit.text = line;
            // In a team battle only the reporting member shows a damage total, which adds recorded
            // and pending damage.
            damage.text = ledger.Team && !ledger.Reporter ? "组队挑战　伤害由队长上报"
                : "本场有效伤害 " + (ledger.TotalDamage + ledger.PendingDamage).ToString("N0")
                  + (ledger.Uncertain ? "（结果待确认）" : "");
            message.text = WorldBossBattle.HitText ?? "";
        }

        void ShowRemnant(Battler boss)
        {
            WorldBossRemnant remnant = boss.GetComponent<WorldBossRemnant>();
            SetHp(boss.GetBattlerName(), boss.enemyHp, boss.enemyHpMax);
            phase.text = remnant == null ? "" : "第" + remnant.Round + "回合　" + (remnant.Shield > 0
                ? "护盾：" + StringUtil.GetAttackProperty(remnant.Weakness) + "属性可破" : "护盾已击破");
            // Cleared so world boss text does not stay on screen during a remnant fight.
            benefit.text = "";
            damage.text = "";
            message.text = "";
        }

        void SetHp(string name, long hp, long max)
        {
            title.text = name;
            hp = System.Math.Max(0, hp);
            // Width is 608 times hp/max, clamped to 0..1 and divided in double so large totals
            // keep precision. For example, hp 250 of 1000 gives 152.
            hpFill.rectTransform.sizeDelta = new Vector2(608 * (max > 0 ? Mathf.Clamp01((float)((double)hp / max)) : 0), 26);
            hpLabel.text = hp.ToString("N0") + " / " + max.ToString("N0");
        }

        void Add(Battler target, string value)
        {
            EnsureUI();
            root.SetActive(true);
            Text text = Label(root.transform, 0, 0, 520, 40, 28);
            text.alignment = TextAnchor.MiddleCenter;
            text.text = value;
            var rect = text.rectTransform;
            // Centred anchor and pivot make anchoredPosition an offset from the canvas centre,
            // which is what Place computes.
            rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(.5f, .5f);
            var item = new Floating { text = text, target = target, anchor = Anchor(target) };
            floats.Add(item);
            // Placed at once so the label does not sit at the canvas centre for its first frame.
            Place(BattleManager.GetInstance(), item);
        }

        static Vector3 Anchor(Battler target) => target.GetDefAnimPos(false) + Vector3.up * .5f;

        void UpdateFloats(BattleManager bm)
        {
            // Walks backwards so RemoveAt does not skip the next item.
            for (int i = floats.Count - 1; i >= 0; i--)
            {
                Floating item = floats[i];
                // Unscaled time keeps labels moving when the game's time scale is changed.
                item.age += Time.unscaledDeltaTime;
                if (item.age >= FloatSeconds || item.text == null)
                {
                    if (item.text != null) Destroy(item.text.gameObject);
                    floats.RemoveAt(i);
                    continue;
                }
                Place(bm, item);
            }
        }

        void Place(BattleManager bm, Floating item)
        {
            if (item.target != null) item.anchor = Anchor(item.target);
            float progress = item.age / FloatSeconds;
            Camera view = bm != null && bm.battleCamera != null ? bm.battleCamera : Camera.main;
            if (view != null)
            {
                // The rise eases out: the offset is 0.6 × (1 − (1 − p)²), so halfway through (p
                // 0.5) the label is 0.45 units up.
                Vector3 point = view.WorldToViewportPoint(item.anchor + Vector3.up * (FloatRise * (1 - (1 - progress) * (1 - progress))));
                Vector2 size = surface.rect.size;
                // Viewport 0..1 maps to canvas units around the centre. For example, x 0.75 on a
                // 1920-wide canvas gives 480.
                item.text.rectTransform.anchoredPosition = new Vector2((point.x - .5f) * size.x, (point.y - .5f) * size.y);
            }
            Color color = item.text.color;
            // Fully opaque until 60% of the lifetime, then fades linearly. At p 0.8 the alpha is
            // 0.5.
            color.a = 1 - Mathf.InverseLerp(.6f, 1f, progress);
            item.text.color = color;
        }

        void OnDestroy()
        {
            // The canvas root is not a child of this object, so it is destroyed here.
            if (root != null) Destroy(root);
        }

        /// <summary>
        /// Anchors to the parent's top-left corner and measures y downward, so callers pass
        /// screen-style offsets.
        /// </summary>
        static void Place(RectTransform rt, float x, float y, float w, float h)
        {
            rt.anchorMin = rt.anchorMax = new Vector2(0, 1); rt.pivot = new Vector2(0, 1);
            rt.anchoredPosition = new Vector2(x, -y); rt.sizeDelta = new Vector2(w, h);
        }

        static GameObject Box(Transform parent, string name, float x, float y, float w, float h, Color color)
        {
            var go = new GameObject(name, typeof(RectTransform), typeof(Image));
            go.transform.SetParent(parent, false);
            Place(go.GetComponent<RectTransform>(), x, y, w, h);
            // Raycasts are off so the HUD does not catch pointer input.
            var image = go.GetComponent<Image>(); image.color = color; image.raycastTarget = false;
            return go;
        }

        Text Label(Transform parent, float x, float y, float w, float h, int size)
        {
            var go = new GameObject("Text", typeof(RectTransform), typeof(Text));
            go.transform.SetParent(parent, false);
            Place(go.GetComponent<RectTransform>(), x, y, w, h);
            var text = go.GetComponent<Text>();
            text.font = font; text.fontSize = size; text.color = new Color(1, .9f, .65f);
            text.raycastTarget = false; text.supportRichText = true;
            text.horizontalOverflow = HorizontalWrapMode.Wrap;
            return text;
        }
    }
}
