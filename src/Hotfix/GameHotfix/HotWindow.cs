/*
 * Builds plain panel windows in code on HotUi's canvas. Each has a head part, whose rows are added
 * once at build time, and a list part that is cleared and rebuilt on refresh. Rows are stacked
 * downward by keeping a running y for each part. Button and Input place themselves after any text
 * already in the row through Place. A static field makes sure only one window is shown at a time.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace GameHotfix
{
    /// <summary>
    /// 热更层的朴素窗口（同 HotUi 在代码里搭）：GameHotfixUi 画布上一块面板 = 标题 + 关闭按钮 + 固定的表头行（Head：输入框、操作按钮、
    /// 状态行 Status）+ 每次刷新重搭的列表行（List）。一行是一个名字唯一的子物体：左边一段文字，右边依次排按钮和输入框，
    /// 所以每个按钮都有「窗口/Head|List/行/按钮」这样的路径。同时只开一个窗口。
    /// </summary>
    sealed class HotWindow
    {
        const float Width = 900f, RowHeight = 38f, TextWidth = 520f, ItemWidth = 110f;
        /// <summary>
        /// The window now shown; Show closes it before another window takes its place.
        /// </summary>
        static HotWindow _open;

        readonly GameObject _root;
        readonly RectTransform _head, _list;
        readonly Text _status;
        /// <summary>
        /// Next free y, counting down from 0 in steps of RowHeight, for the head and the list.
        /// </summary>
        float _headY, _listY;

        public HotWindow(string name, string title)
        {
            _root = Rect(name, HotUi.Root, new Vector2(Width, 640f)).gameObject;
            var rt = (RectTransform)_root.transform;
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
            _root.AddComponent<Image>().color = new Color(0f, 0f, 0.1f, 0.88f);
            _head = Rect("Head", _root.transform, new Vector2(Width, 0f));
            Text(Rect("Title", _head, new Vector2(TextWidth, RowHeight)), title);
            // The Close button goes in the Title row: Title already has its Text child, so Place
            // puts the button at x 520.
            Button(_head.Find("Title"), "Close", "关闭", Close);
            // The title uses the row at y 0; Status takes -38, and head rows added later start at
            // -76.
            _headY = -RowHeight;
            _status = Text(Row(_head, ref _headY, "Status"), "");
            _list = Rect("List", _root.transform, new Vector2(Width, 0f));
            // A new window starts hidden until Show.
            _root.SetActive(false);
        }

        public bool IsOpen => _root != null && _root.activeSelf;

        public void Show()
        {
            // Showing one window closes any other, and moving it to last sibling draws it above
            // other children of the canvas.
            if (_open != null && _open != this) _open.Close();
            _open = this;
            _root.transform.SetAsLastSibling();
            _root.SetActive(true);
        }

        public void Close()
        {
            if (_open == this) _open = null;
            if (_root != null) _root.SetActive(false);
        }

        /// <summary>状态行：操作结果、服务器的错误。</summary>
        public string Status { set { _status.text = value ?? ""; } }

        /// <summary>表头加一行（建窗时一次）。</summary>
        public Transform HeadRow(string name, string text)
        {
            Transform row = Row(_head, ref _headY, name);
            if (!string.IsNullOrEmpty(text)) Text(row, text);
            // The list moves below the head after every head row: with one added head row, _headY
            // is -114, so the list starts at -152.
            _list.anchoredPosition = new Vector2(0f, _headY - RowHeight);
            return row;
        }

        /// <summary>列表加一行（刷新时先 ClearList）。</summary>
        public Transform ListRow(string name, string text)
        {
            Transform row = Row(_list, ref _listY, name);
            Text(row, text);
            return row;
        }

        public void ClearList()
        {
            for (int i = _list.childCount - 1; i >= 0; i--)
            {
                GameObject child = _list.GetChild(i).gameObject;
                // Destroy is deferred to the end of the frame, so the row is also deactivated to
                // hide it at once.
                child.SetActive(false);
                UnityEngine.Object.Destroy(child);
            }
            // Resetting y makes the next ListRow start again at the top of the list.
            _listY = 0f;
        }

        /// <summary>行尾加一个按钮。</summary>
        public static Button Button(Transform row, string name, string label, Action onClick)
        {
            RectTransform rt = Rect(name, row, new Vector2(ItemWidth - 6f, RowHeight - 6f));
            rt.gameObject.AddComponent<Image>().color = new Color(0.25f, 0.3f, 0.45f, 1f);
            var button = rt.gameObject.AddComponent<Button>();
            button.onClick.AddListener(() => onClick());
            // The label rect is named Text, so Text() reuses it instead of nesting another rect.
            Text(Rect("Text", rt, rt.sizeDelta), label).alignment = TextAnchor.MiddleCenter;
            Place(rt, row);
            return button;
        }

        /// <summary>行尾加一个输入框（wide：占两格）。</summary>
        public static InputField Input(Transform row, string name, bool wide = false)
        {
            // A wide input is 324 wide, otherwise 159, but Place still steps one ItemWidth per
            // item, so a wide input reaches into the next slot.
            RectTransform rt = Rect(name, row, new Vector2(ItemWidth * (wide ? 3 : 1.5f) - 6f, RowHeight - 6f));
            rt.gameObject.AddComponent<Image>().color = Color.white;
            var input = rt.gameObject.AddComponent<InputField>();
            Place(rt, row);
            return input;
        }

        static Transform Row(RectTransform parent, ref float y, string name)
        {
            RectTransform row = Rect(name, parent, new Vector2(Width, RowHeight));
            row.anchoredPosition = new Vector2(0f, y);
            y -= RowHeight;
            return row;
        }

        // 行里从左往右排（item 是刚加的最后一件）：文字占 TextWidth，其后每件占 ItemWidth
        static void Place(RectTransform item, Transform row)
        {
            // Slots are counted, not measured: in a row with text and one button, the next item
            // gives childCount 3, index 1, x = 520 + 110 = 630.
            bool hasText = row.Find("Text") != null;
            int index = row.childCount - 1 - (hasText ? 1 : 0);
            item.anchoredPosition = new Vector2((hasText ? TextWidth : 0f) + index * ItemWidth, 0f);
        }

        static RectTransform Rect(string name, Transform parent, Vector2 size)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.layer = 5;
            var rt = (RectTransform)go.transform;
            rt.SetParent(parent, false);
            // A top-left anchor and pivot make each position an offset from the parent's top-left
            // corner, with y going negative downward.
            rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0f, 1f);
            rt.sizeDelta = size;
            return rt;
        }

        static Text Text(Transform row, string text)
        {
            // If the given transform is already named Text, the Text component goes on it
            // directly; otherwise a child Text rect is created.
            RectTransform rt = row.name == "Text" ? (RectTransform)row : Rect("Text", row, new Vector2(TextWidth, RowHeight));
            var t = rt.gameObject.AddComponent<Text>();
            t.font = HotUi.Font;
            t.fontSize = 20;
            t.color = Color.white;
            t.alignment = TextAnchor.MiddleLeft;
            t.horizontalOverflow = HorizontalWrapMode.Overflow;
            t.text = text ?? "";
            return t;
        }
    }
}
