/*
 * Builds and drives a uGUI view of world-boss personal reward tiers or global energy milestones.
 * Open creates a standalone overlay that pauses the game and adds a back button; Attach nests the
 * same view under a caller's transform without pausing. Draw records the energy values it shows,
 * and Update compares them each frame, rebuilding through Redraw on any change and otherwise
 * moving a joystick selection over the buttons. Every exit passes through Close, which restores
 * pause state, destroys the panel and then runs the chosen callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaVia.WorldBoss
{
    public sealed class WorldBossEnergyRewardPanel : MonoBehaviour
    {
        WorldBossOnlineServices service;
        UnityEngine.Events.UnityAction returned;
        GameManager owner;
        /// <summary>
        /// Pause state from before Open; OnDestroy restores it only if the panel is destroyed
        /// without going through Close.
        /// </summary>
        bool wasPaused;
        /// <summary>
        /// Frame on which the panel was built or rebuilt; Update ignores input on that frame, so
        /// the press that opened the panel is not applied to it.
        /// </summary>
        int opened;
        int selected;
        bool globalRewards;
        bool embedded;
        UnityEngine.Events.UnityAction leaving;
        UnityEngine.Events.UnityAction cancelled;
        Font font;
        /// <summary>
        /// Energy values from the last Draw; any difference in Update triggers a redraw.
        /// </summary>
        long seenMaterial = -1L;
        long seenEnergy = -1L;
        long seenContribution = -1L;
        long seenSession = -1L;
        long seenFull = -1L;
        int seenMask = -1;
        int seenPercent = -1;
        int seenOpen = -1;
        bool seenEnded;
        readonly List<Button> buttons = new List<Button>();

        public static void Open(WorldBossOnlineServices source, UnityEngine.Events.UnityAction done = null, bool global = false)
        {
            // Does nothing unless the service is live with energy data and the aside panel exists
            // to lend its layer, frame sprite and font.
            if (source == null || !source.Live || source.Energy == null) return;
            var panel = AsidePanel.GetInstance();
            if (panel == null) return;
            MenuPanel.GetInstance().activeUI = null;
            ChoicePanel.GetInstance().Close();
            panel.Close();
            var root = new GameObject("讨伐能量与奖励", typeof(RectTransform), typeof(Image), typeof(Canvas), typeof(GraphicRaycaster))
            { layer = panel.gameObject.layer };
            root.transform.SetParent(panel.transform.parent, false);
            root.transform.SetAsLastSibling();
            // An override canvas sorted at 1000 draws above its sibling UI whatever the hierarchy
            // order.
            var canvas = root.GetComponent<Canvas>(); canvas.overrideSorting = true; canvas.sortingOrder = 1000;
            var rect = root.GetComponent<RectTransform>(); rect.pivot = rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.sizeDelta = new Vector2(1480f, 900f);
            // Reuses the aside panel's sprite image named Main as the frame; without it, a nearly
            // opaque dark fill is used.
            var border = panel.GetComponentsInChildren<Image>(true).FirstOrDefault(i => i.sprite != null && i.name == "Main");
            var image = root.GetComponent<Image>();
            if (border != null) { image.sprite = border.sprite; image.type = border.type; image.color = border.color; image.material = border.material; }
            else image.color = new Color(0.04f, 0.04f, 0.04f, 0.98f);
            var ui = root.AddComponent<WorldBossEnergyRewardPanel>();
            ui.service = source;
            ui.returned = done;
            ui.globalRewards = global;
            ui.font = panel.GetComponentsInChildren<Text>(true).Select(x => x.font).FirstOrDefault(x => x != null);
            ui.opened = Time.frameCount;
            ui.owner = GameManager.GetInstance();
            // Pauses the game and records the previous state, which Close and OnDestroy restore.
            if (ui.owner != null) { ui.wasPaused = ui.owner.isPause; ui.owner.isPause = true; }
            ui.Draw();
        }

        RectTransform Rect(string name, Transform parent, Vector2 pos, Vector2 size, Type kind)
        {
            var go = new GameObject(name, typeof(RectTransform), kind) { layer = gameObject.layer };
            go.transform.SetParent(parent, false);
            var r = go.GetComponent<RectTransform>(); r.pivot = r.anchorMin = r.anchorMax = new Vector2(0.5f, 0.5f);
            r.anchoredPosition = pos; r.sizeDelta = size; return r;
        }

        Text Label(string text, Vector2 pos, Vector2 size, int scale = 28)
        {
            var t = Rect("文字", transform, pos, size, typeof(Text)).GetComponent<Text>();
            t.font = font; t.fontSize = scale; t.alignment = TextAnchor.MiddleCenter;
            t.color = new Color(1f, 0.92f, 0.72f); t.text = text; t.raycastTarget = false; return t;
        }

        void Bar(Transform parent, float y, float width, float fraction)
        {
            var back = Rect("进度底", parent, new Vector2(0f, y), new Vector2(width, 18f), typeof(Image));
            back.GetComponent<Image>().color = new Color(0.18f, 0.18f, 0.18f);
            // The fill is pivoted and anchored on the bar's left edge, so it grows rightward;
            // fraction 0.5 on a 1040 bar gives a fill 520 wide.
            var fill = Rect("当前进度", back, Vector2.zero, new Vector2(width * Mathf.Clamp01(fraction), 18f), typeof(Image));
            fill.pivot = new Vector2(0f, 0.5f); fill.anchorMin = fill.anchorMax = new Vector2(0f, 0.5f);
            fill.anchoredPosition = Vector2.zero;
            fill.GetComponent<Image>().color = new Color(0.12f, 0.72f, 0.82f);
        }

        Button Action(string text, Vector2 pos, Vector2 size, UnityEngine.Events.UnityAction action, bool enabled = true)
        {
            var r = Rect("操作", transform, pos, size, typeof(Image));
            r.GetComponent<Image>().color = new Color(0.16f, 0.16f, 0.16f);
            var b = r.gameObject.AddComponent<Button>(); b.targetGraphic = r.GetComponent<Image>(); b.interactable = enabled;
            b.onClick.AddListener(action);
            var label = Rect("标题", r, Vector2.zero, size, typeof(Text)).GetComponent<Text>();
            label.font = font; label.fontSize = 26; label.alignment = TextAnchor.MiddleCenter;
            label.color = enabled ? new Color(1f, 0.9f, 0.65f) : Color.gray; label.text = text; label.raycastTarget = false;
            // Update navigates buttons by index in creation order.
            buttons.Add(b);
            return b;
        }

        public static WorldBossEnergyRewardPanel Attach(WorldBossOnlineServices source, RectTransform parent, bool global,
            Font textFont, UnityEngine.Events.UnityAction done, UnityEngine.Events.UnityAction suspend, UnityEngine.Events.UnityAction cancel)
        {
            // Embedded mode has no pause and no back button. B or a lost service invokes cancel
            // rather than done, and suspend runs before a claim closes the panel.
            var root = new GameObject(global ? "全服能量收集进度" : "个人能力收集进度", typeof(RectTransform)) { layer = parent.gameObject.layer };
            root.transform.SetParent(parent, false);
            var rect = root.GetComponent<RectTransform>(); rect.pivot = rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.sizeDelta = new Vector2(1480f, 650f);
            var panel = root.AddComponent<WorldBossEnergyRewardPanel>();
            panel.service = source; panel.globalRewards = global; panel.embedded = true; panel.font = textFont;
            panel.returned = done; panel.leaving = suspend; panel.cancelled = cancel; panel.opened = Time.frameCount;
            panel.Draw();
            return panel;
        }

        void Draw()
        { var energy = service.Energy; seenMaterial = energy.material; seenEnergy = energy.energy;
          seenContribution = energy.myContribution; seenSession = energy.sessionId; seenFull = energy.fullEnergy; seenMask = energy.personalMask; seenPercent = energy.percent; seenOpen = energy.open; seenEnded = energy.campaignEnded;
          Label(globalRewards ? WorldBossActivityGuide.Tabs[2] : WorldBossActivityGuide.Tabs[3],
              new Vector2(0, 275), new Vector2(1300, 60), 36);
          if (!globalRewards)
          {
              Label("个人贡献　" + energy.myContribution.ToString("N0"), new Vector2(0, 210), new Vector2(1200, 45));
              // Falls back to built-in thresholds unless the service supplies exactly five.
              var thresholds = energy.personalThresholds != null && energy.personalThresholds.Length == 5
                  ? energy.personalThresholds : new[] { 1500L, 4500L, 9000L, 14500L, 21000L };
              Bar(transform, 112f, 1040f, PersonalProgress(energy.myContribution, thresholds));
              var names = new[] { "金币8万", "因子1000", "波奇汽车", "攻击特效三选一", "钓鱼佬称号" };
              for (var i = 0; i < 5; i++)
              {
                  // Copies the index because a for-loop variable is shared by every closure
                  // created in the loop.
                  var tier = i;
                  // Nodes sit every 260 units from -520 to 520, the ends of the 1040 bar, matching
                  // PersonalProgress, where each gap between thresholds is a quarter of the bar.
                  var x = -520 + i * 260;
                  var required = thresholds[i];
                  // Bit i of personalMask marks tier i as claimed.
                  var claimed = (energy.personalMask & (1 << i)) != 0;
                  // Claimable only while open is 1 or after the campaign has ended, and only once
                  // contribution reaches the threshold.
                  var ready = (energy.open == 1 || energy.campaignEnded) && energy.myContribution >= required;
                  Label(required.ToString("N0"), new Vector2(x, 145), new Vector2(240, 40));
                  Rect("个人阶段节点", transform, new Vector2(x, 112f), new Vector2(12f, 28f), typeof(Image))
                      .GetComponent<Image>().color = energy.myContribution >= required ? new Color(1f, .82f, .35f) : Color.gray;
                  var sprite = Resources.Load<Sprite>(i == 4 ? "WorldBoss/Titles/Fisher" : "WorldBoss/UI/EnergyReward" + (i + 1));
                  if (sprite != null)
                  {
                      var icon = Rect("奖励素材", transform, new Vector2(x, 20), i == 4 ? new Vector2(220, 90) : new Vector2(128, 128), typeof(Image)).GetComponent<Image>();
                      icon.sprite = sprite; icon.preserveAspect = true; icon.raycastTarget = false;
                  }
                  Label(names[i], new Vector2(x, -80), new Vector2(250, 60), 24);
                  Action(claimed ? "已领取" : ready ? "领取奖励" : "未达成", new Vector2(x, -150), new Vector2(225, 50),
                      () => { LeaveForWorkflow(() => WorldBossActivityRewardMenu.ClaimTier(service, tier, returned)); }, !claimed && ready);
              }
          }
          else
          {
              Label(WorldBossPhaseTwoRules.EnergyProgress(energy), new Vector2(0, 210), new Vector2(1250, 45));
              // A fullEnergy of zero or less shows an empty bar rather than dividing by zero; Bar
              // clamps fractions above one.
              Bar(transform, 165f, 1120f, energy.fullEnergy > 0
                  ? (float)((double)energy.energy / energy.fullEnergy) : 0f);
              var damage = new[] { "25% 伤害+25%", "50% 伤害+50%", "75% 伤害+75%", "100% 伤害+100%" };
              for (var i = 0; i < 4; i++)
              {
                  // Nodes at -280, 0, 280 and 560 on the 1120 bar centred at 0 mark 25, 50, 75 and
                  // 100 percent of its width.
                  var x = -560 + (i + 1) * 280;
                  Rect("阶段节点", transform, new Vector2(x, 165f), new Vector2(14f, 30f), typeof(Image))
                      .GetComponent<Image>().color = energy.percent >= (i + 1) * 25 ? new Color(1f, .82f, .35f) : Color.gray;
                  Label(damage[i], new Vector2(x, 120f), new Vector2(250, 45), 23);
              }
              var rewards = new[] { "宝箱5个", "宝箱5个  金币8万", "宝箱5个  金币8万  因子500", "宝箱5个  金币8万  因子500  纪念名片" };
              for (var i = 0; i < 4; i++)
              {
                  var y = 30f - i * 85;
                  Label(((i + 1) * 25) + "%", new Vector2(-560, y), new Vector2(150, 55));
                  Label(rewards[i], new Vector2(-60, y), new Vector2(810, 65), 24);
                  Label(energy.percent >= (i + 1) * 25 ? "已达成" : "未达成", new Vector2(520, y), new Vector2(200, 55), 24);
              }
          }
          // Only the standalone panel gets a back button.
          if (!embedded) Action("返回", new Vector2(globalRewards ? 0 : 330, -365), new Vector2(300, 55), () => Close(returned));
        }

        void LeaveForWorkflow(UnityEngine.Events.UnityAction next)
        {
            leaving?.Invoke();
            Close(next);
        }

        /// <summary>
        /// Places contribution on five evenly spaced nodes. Below the first threshold gives 0, each
        /// segment between thresholds adds a quarter, and reaching the last gives 1. With the
        /// defaults, 6000 falls between 4500 and 9000, giving (1 + 1500 / 4500) / 4 ≈ 0.333. Max(1,
        /// ...) guards against equal thresholds.
        /// </summary>
        static float PersonalProgress(long contribution, long[] thresholds)
        {
            if (contribution < thresholds[0]) return 0f;
            for (var i = 1; i < thresholds.Length; i++)
                if (contribution < thresholds[i])
                    return (i - 1 + (float)((contribution - thresholds[i - 1])
                        / (double)Math.Max(1L, thresholds[i] - thresholds[i - 1]))) / 4f;
            return 1f;
        }

        /// <summary>
        /// Children are deactivated because Destroy takes effect only at the end of the frame, and
        /// the old widgets would otherwise render alongside the new ones. Resetting opened skips
        /// the current frame's input.
        /// </summary>
        void Redraw()
        { foreach (Transform child in transform) { child.gameObject.SetActive(false); Destroy(child.gameObject); } buttons.Clear(); Draw(); selected = Mathf.Clamp(selected, 0, buttons.Count - 1); opened = Time.frameCount; }

        void Update()
        {
            // A lost service or missing energy data closes the panel, calling cancel when embedded
            // and nothing when standalone.
            if (!service.Live) { Close(embedded ? cancelled : null); return; }
            var energy = service.Energy;
            if (energy == null) { Close(embedded ? cancelled : null); return; }
            if (energy.material != seenMaterial || energy.energy != seenEnergy || energy.myContribution != seenContribution || energy.sessionId != seenSession || energy.fullEnergy != seenFull || energy.personalMask != seenMask || energy.percent != seenPercent || energy.open != seenOpen || energy.campaignEnded != seenEnded)
            { Redraw(); return; }
            if (Time.frameCount <= opened) return;
            var input = InputManager.GetInstance()?.myJoystickController;
            if (input == null) return;
            if (input.bBtn.IsClick()) { Close(embedded ? cancelled : returned); return; }
            if (buttons.Count == 0) return;
            // Arrows wrap through the buttons; adding Count before subtracting keeps the index
            // non-negative, so 0 with three buttons moves to 2.
            if (input.arrowDownBtn.IsClick() || input.arrowRightBtn.IsClick()) selected = (selected + 1) % buttons.Count;
            if (input.arrowUpBtn.IsClick() || input.arrowLeftBtn.IsClick()) selected = (selected + buttons.Count - 1) % buttons.Count;
            for (var i = 0; i < buttons.Count; i++) buttons[i].GetComponent<Image>().color = i == selected ? new Color(.28f, .23f, .12f) : new Color(.16f, .16f, .16f);
            if (input.aBtn.IsClick() && buttons[selected].interactable) buttons[selected].onClick.Invoke();
        }

        void Close(UnityEngine.Events.UnityAction after)
        {
            // Unpauses only if the same game manager is still current and no battle scene is busy.
            // Clearing owner stops OnDestroy from then restoring the older pause state.
            if (owner != null && GameManager.GetInstance() == owner && !owner.BattleSceneBusy()) owner.isPause = false;
            owner = null;
            gameObject.SetActive(false);
            Destroy(gameObject);
            // The callback runs while the destroyed object is inactive but still exists until the
            // end of the frame.
            after?.Invoke();
        }
        /// <summary>
        /// Handles destruction without Close, such as the parent being destroyed, by restoring the
        /// pause state recorded in Open.
        /// </summary>
        void OnDestroy() { if (owner != null && GameManager.GetInstance() == owner && !owner.BattleSceneBusy()) owner.isPause = wasPaused; }
    }
}
