/*
 * Builds a modal notice entirely in code. A screen-space overlay canvas carries a dimming
 * full-screen mask and a centred box with a title, a message, a hint and a button. Show closes any
 * earlier dialog first, so only one is open at a time, and adds an EventSystem if the scene has
 * none so the button can take clicks. Exceptions from the confirm callback are logged as warnings,
 * not rethrown.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TorsaVia
{
    // 被顶号提示框：仅一个「确认」按钮，点击后关闭并执行回调。
    public static class KickNoticeDialog
    {
        /// <summary>
        /// The single live dialog root; Close destroys it and clears this reference.
        /// </summary>
        private static GameObject _root;
        private static TMP_FontAsset _fontAsset;

        /// <summary>
        /// Loads the font from Resources on first use and caches it. If loading fails, each access
        /// tries again and BuildText keeps the default TMP font.
        /// </summary>
        private static TMP_FontAsset FontAssetRef =>
            _fontAsset = _fontAsset != null
                ? _fontAsset
                : Resources.Load<TMP_FontAsset>("Fonts/FMM1_凤凰点阵体 SDF");

        public static void Show(string message, Action onConfirm)
        {
            Close();
            EnsureEventSystem();

            var rootGo = new GameObject("KickNoticeCanvas");
            _root = rootGo;
            var canvas = rootGo.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // The high sorting order draws this canvas above overlay canvases with lower orders.
            canvas.sortingOrder = 45000;
            var scaler = rootGo.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            // The layout is authored at 1920x1080 and scaled, weighting width and height equally.
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            scaler.matchWidthOrHeight = 0.5f;
            rootGo.AddComponent<GraphicRaycaster>();

            var maskGo = new GameObject("Mask", typeof(RectTransform));
            maskGo.transform.SetParent(rootGo.transform, false);
            var maskRt = (RectTransform)maskGo.transform;
            maskRt.anchorMin = Vector2.zero;
            maskRt.anchorMax = Vector2.one;
            maskRt.offsetMin = Vector2.zero;
            maskRt.offsetMax = Vector2.zero;
            var mask = maskGo.AddComponent<Image>();
            mask.color = new Color(0f, 0f, 0f, 0.75f);
            // The mask is a raycast target, so it swallows clicks meant for anything behind the
            // dialog.
            mask.raycastTarget = true;

            var boxGo = new GameObject("Box", typeof(RectTransform));
            boxGo.transform.SetParent(rootGo.transform, false);
            var boxRt = (RectTransform)boxGo.transform;
            boxRt.anchorMin = boxRt.anchorMax = new Vector2(0.5f, 0.5f);
            boxRt.sizeDelta = new Vector2(760f, 320f);
            var boxBg = boxGo.AddComponent<Image>();
            boxBg.color = new Color(0.08f, 0.08f, 0.1f, 1f);
            var boxOutline = boxGo.AddComponent<Outline>();
            boxOutline.effectColor = new Color(0.55f, 0.35f, 0.2f, 1f);
            boxOutline.effectDistance = new Vector2(2f, -2f);

            // Each text is anchored and pivoted at the box's top-left, and its top edge sits the
            // given distance below the box top: 44 for the title, 120 for the message, 204 for the
            // hint.
            BuildText(boxGo.transform, "Title", "账号被顶下线", 30,
                new Color(1f, 0.82f, 0.30f),
                new Vector2(0f, 1f), new Vector2(0f, 1f),
                new Vector2(0f, 1f), new Vector2(0, -44f), new Vector2(700f, 44f));
            // A null or empty message falls back to a built-in default text.
            BuildText(boxGo.transform, "Message", string.IsNullOrEmpty(message) ? "你的账号已在其他设备登录，本机已退出。" : message, 20,
                new Color(0.9f, 0.9f, 0.92f),
                new Vector2(0f, 1f), new Vector2(0f, 1f),
                new Vector2(0f, 1f), new Vector2(0, -120f), new Vector2(700f, 90f));
            BuildText(boxGo.transform, "Hint", "点“确认”后回到登录界面", 16,
                new Color(0.6f, 0.6f, 0.65f),
                new Vector2(0f, 1f), new Vector2(0f, 1f),
                new Vector2(0f, 1f), new Vector2(0, -204f), new Vector2(700f, 26f));

            var btnGo = new GameObject("Confirm", typeof(RectTransform));
            btnGo.transform.SetParent(boxGo.transform, false);
            var btnRt = (RectTransform)btnGo.transform;
            // Anchor and pivot both sit at bottom centre, so the button rests 26 units above the
            // box's lower edge.
            btnRt.anchorMin = btnRt.anchorMax = new Vector2(0.5f, 0f);
            btnRt.pivot = new Vector2(0.5f, 0f);
            btnRt.anchoredPosition = new Vector2(0, 26f);
            btnRt.sizeDelta = new Vector2(240f, 56f);
            var btnBg = btnGo.AddComponent<Image>();
            btnBg.color = new Color(0.25f, 0.45f, 0.8f, 1f);
            var btn = btnGo.AddComponent<Button>();
            btn.targetGraphic = btnBg;
            // Stretch anchors with zero offsets make the label fill the button.
            BuildText(btnGo.transform, "Text", "确 认", 22, Color.white,
                new Vector2(0f, 0f), new Vector2(1f, 1f),
                new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero);

            btn.onClick.AddListener(() =>
            {
                // Close runs before the callback, so a callback that calls Show again does not
                // lose its new dialog.
                Close();
                try { onConfirm?.Invoke(); }
                catch (Exception e) { Debug.LogWarning("[Net] 顶号确认回调异常: " + e.Message); }
            });

            Debug.Log("[Net] 已弹出被顶号提示框（等玩家点确认）");
        }

        public static void Close()
        {
            if (_root != null)
            {
                // Destroy takes effect at the end of the frame, but clearing _root at once lets
                // Show build a replacement straight away.
                UnityEngine.Object.Destroy(_root);
                _root = null;
            }
        }

        private static void EnsureEventSystem()
        {
            // FindObjectOfType skips inactive objects, so an inactive EventSystem does not stop a
            // new one being made.
            if (UnityEngine.Object.FindObjectOfType<EventSystem>() != null) return;
            var es = new GameObject("EventSystem");
            es.AddComponent<EventSystem>();
            es.AddComponent<StandaloneInputModule>();
        }

        private static void BuildText(Transform parent, string name, string content,
            int size, Color color, Vector2 anchorMin, Vector2 anchorMax,
            Vector2 pivot, Vector2 pos, Vector2 sizeDelta)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            var rt = (RectTransform)go.transform;
            rt.anchorMin = anchorMin;
            rt.anchorMax = anchorMax;
            rt.pivot = pivot;
            rt.anchoredPosition = pos;
            rt.sizeDelta = sizeDelta;
            var tmp = go.AddComponent<TextMeshProUGUI>();
            if (FontAssetRef != null) tmp.font = FontAssetRef;
            tmp.fontSize = size;
            tmp.color = color;
            tmp.text = content;
            tmp.alignment = TextAlignmentOptions.Center;
            tmp.enableWordWrapping = true;
            // Texts do not block raycasts, so clicks on the label reach the button's image.
            tmp.raycastTarget = false;
        }
    }
}
