/*
 * Builds a full-screen settlement overlay in code: a dimmed backdrop, a fixed-size card with the
 * personal and team records, and a confirm button. Create stores the two callbacks and builds the
 * card. When the flag asks for it, Create also stacks a quotes dialog on top, which keeps confirm
 * disabled until its continue button is pressed. Each callback is set to null before it is
 * invoked, so it fires at most once. Rects are anchored to the parent's top-left with y measured
 * downward, except the centered containers.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaVia.WorldBoss
{
    /// <summary>
    /// 活动尾声的讨伐结算画面：个人与组队两份记录（累计伤害、排名）。
    /// 第一次观看时先弹出共创者寄语，关闭寄语时回报“已观看”；点“确定”结束画面。
    /// </summary>
    public sealed class WorldBossSettlementView : MonoBehaviour
    {
        /// <summary>
        /// Plain data filled by the caller; a null record or Available false shows the
        /// not-participated line, and Rank 0 or below shows as unranked.
        /// </summary>
        public sealed class Result
        {
            public bool Available;
            public long Damage;
            public int Rank;
        }

        Font font;
        Action quotesClosed, finished;
        GameObject quotes;
        Button confirm;

        public static WorldBossSettlementView Create(Transform parentCanvasTrans, Font customFont, Result personalRecord, Result teamRecord,
            bool showMaaAddictionQuotesDialog, Action onMaaAddictionClosed, Action onViewCreditsAward)
        {
            var go = new GameObject("WorldBossSettlement", typeof(RectTransform), typeof(Image));
            go.transform.SetParent(parentCanvasTrans, false);
            var rect = go.GetComponent<RectTransform>();
            // Stretch anchors with a zero sizeDelta make the backdrop fill the parent canvas; its
            // Image also catches clicks aimed at whatever lies behind.
            rect.anchorMin = Vector2.zero; rect.anchorMax = Vector2.one; rect.pivot = new Vector2(.5f, .5f);
            rect.anchoredPosition = Vector2.zero; rect.sizeDelta = Vector2.zero;
            go.GetComponent<Image>().color = new Color(0, 0, 0, .78f);
            var view = go.AddComponent<WorldBossSettlementView>();
            // Falls back to Unity's built-in legacy font when none is given; this must be set
            // before Build, because Label reads this field.
            view.font = customFont ?? Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            view.quotesClosed = onMaaAddictionClosed;
            view.finished = onViewCreditsAward;
            view.Build(personalRecord, teamRecord);
            // The dialog is created after the card, so it is a later sibling and draws on top of
            // it.
            if (showMaaAddictionQuotesDialog) view.ShowQuotes();
            return view;
        }

        void Build(Result personal, Result team)
        {
            var results = new GameObject("SettlementResults", typeof(RectTransform));
            results.transform.SetParent(transform, false);
            // The container is centered at 1100×640, and the card is placed at (0,0) inside it
            // with the same size, so the card covers the container exactly.
            Center(results.GetComponent<RectTransform>(), 1100, 640);
            GameObject card = Box(results.transform, "SettlementCard", 0, 0, 1100, 640, new Color(.06f, .05f, .04f, .97f));
            Label(card.transform, "断章之影 · 讨伐结算", 40, 50, 1020, 60, 40).alignment = TextAnchor.MiddleCenter;
            Label(card.transform, Line("个人讨伐记录", personal), 80, 160, 940, 110, 30);
            Label(card.transform, Line("组队讨伐记录", team), 80, 290, 940, 110, 30);
            Label(card.transform, "感谢每一位参与讨伐的猎人。", 80, 420, 940, 60, 26).alignment = TextAnchor.MiddleCenter;
            confirm = Button(card.transform, "确定", 425, 530, 250, 64, Finish);
        }

        static string Line(string label, Result record)
        {
            if (record == null || !record.Available) return label + "\n未参与";
            return label + "\n累计伤害 " + record.Damage.ToString("N0") + "　　排名 " + (record.Rank > 0 ? "第" + record.Rank + "名" : "未上榜");
        }

        void ShowQuotes()
        {
            // Confirm stays disabled while the quotes are up, and Finish also refuses while they
            // exist, so the overlay cannot close before the quotes callback has run.
            confirm.interactable = false;
            quotes = Box(transform, "QuotesDialog", 0, 0, 1200, 560, new Color(.03f, .03f, .04f, .98f));
            // Box anchored the dialog to the top-left; re-centering here overrides that so it sits
            // in the middle of the screen.
            Center(quotes.GetComponent<RectTransform>(), 1200, 560);
            Text text = Label(quotes.transform, WorldBossEpilogueContent.Statue, 60, 50, 1080, 380, 30);
            text.lineSpacing = 1.3f;
            Button(quotes.transform, "继续", 475, 460, 250, 64, CloseQuotes);
        }

        void CloseQuotes()
        {
            // Ignores a repeated continue press once the dialog has been removed.
            if (quotes == null) return;
            Destroy(quotes);
            quotes = null;
            confirm.interactable = true;
            var handler = quotesClosed; quotesClosed = null;
            handler?.Invoke();
        }

        void Finish()
        {
            if (quotes != null) return;
            var handler = finished; finished = null;
            // Destroy takes effect at the end of the frame, so the handler still runs with this
            // object alive; finished is already null, so a second press does nothing.
            Destroy(gameObject);
            handler?.Invoke();
        }

        static void Center(RectTransform rt, float w, float h)
        {
            rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(.5f, .5f);
            rt.anchoredPosition = Vector2.zero; rt.sizeDelta = new Vector2(w, h);
        }

        static void Place(RectTransform rt, float x, float y, float w, float h)
        {
            rt.anchorMin = rt.anchorMax = new Vector2(0, 1); rt.pivot = new Vector2(0, 1);
            // y is negated so callers pass downward distances; for example, y = 160 puts the top
            // edge 160 units below the parent's top.
            rt.anchoredPosition = new Vector2(x, -y); rt.sizeDelta = new Vector2(w, h);
        }

        static GameObject Box(Transform parent, string name, float x, float y, float w, float h, Color color)
        {
            var go = new GameObject(name, typeof(RectTransform), typeof(Image));
            go.transform.SetParent(parent, false);
            Place(go.GetComponent<RectTransform>(), x, y, w, h);
            go.GetComponent<Image>().color = color;
            return go;
        }

        Text Label(Transform parent, string value, float x, float y, float w, float h, int size)
        {
            var go = new GameObject("Text", typeof(RectTransform), typeof(Text));
            go.transform.SetParent(parent, false);
            Place(go.GetComponent<RectTransform>(), x, y, w, h);
            var text = go.GetComponent<Text>();
            text.font = font; text.fontSize = size; text.color = new Color(1, .9f, .65f);
            text.text = value; text.raycastTarget = false; text.horizontalOverflow = HorizontalWrapMode.Wrap;
            return text;
        }

        Button Button(Transform parent, string label, float x, float y, float w, float h, UnityEngine.Events.UnityAction click)
        {
            GameObject go = Box(parent, label, x, y, w, h, new Color(.16f, .16f, .16f));
            var button = go.AddComponent<Button>();
            // The label is inset 2 units on each side of the button and centered in it.
            Label(go.transform, label, 2, 2, w - 4, h - 4, 28).alignment = TextAnchor.MiddleCenter;
            button.onClick.AddListener(click);
            return button;
        }
    }
}
