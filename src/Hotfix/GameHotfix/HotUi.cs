/*
 * Owns the hot-update layer's own overlay canvas, built on first need and kept across scene loads.
 * The canvas holds a toast box and a full-screen fade image. Toast only queues text; Tick, called
 * every frame, advances the battle-intro fade and shows the queued toasts one at a time for
 * ToastSeconds each. Root gives HotWindow the same canvas.
 */
using System.Collections.Generic;
using TorsaVia;
using UnityEngine;
using UnityEngine.UI;

namespace GameHotfix
{
    /// <summary>
    /// 热更层自己的小界面：一块跨场景（DontDestroyOnLoad）的画布，
    /// 上面一条轻提示（HotfixBridge.Tip 的提示逐条显示）和一层入战黑场（battleIntro）。
    /// 界面在代码里搭（同 KickNoticeDialog），由 HotfixMain.OnTick 每帧推进。
    /// </summary>
    static class HotUi
    {
        const float ToastSeconds = 2f;
        /// <summary>
        /// The queue holds at most 8 toasts waiting to be shown; a ninth drops the oldest waiting
        /// one.
        /// </summary>
        const int ToastQueueMax = 8;

        static GameObject _root;
        static GameObject _toastBox;
        static Text _toastText;
        static Image _fade;
        static readonly Queue<string> _toasts = new Queue<string>();
        static float _toastLeft;
        static float _introTime;
        /// <summary>
        /// -1 means no intro is running; Tick treats any value of 0 or more as elapsed intro time.
        /// </summary>
        static float _introSpent = -1f;

        public static void Toast(string text)
        {
            if (string.IsNullOrEmpty(text)) return;
            if (_toasts.Count >= ToastQueueMax) _toasts.Dequeue();
            _toasts.Enqueue(text);
        }

        /// <summary>入战黑场：introTime 秒内渐黑（前 65% 渐变，其后保持），到时撤掉。</summary>
        public static void PlayBattleIntro(bool boss, float introTime)
        {
            Ensure();
            // The 0.1-second floor keeps the alpha division in Tick away from zero.
            _introTime = Mathf.Max(0.1f, introTime);
            _introSpent = 0f;
            _fade.color = new Color(0f, 0f, 0f, 0f);
            _fade.gameObject.SetActive(true);
            HotfixBridge.Log("入战演出 " + (boss ? "BOSS " : "") + _introTime.ToString("0.###") + "s");
        }

        public static void Tick(float deltaTime)
        {
            if (_introSpent >= 0f)
            {
                _introSpent += deltaTime;
                if (_introSpent >= _introTime)
                {
                    _introSpent = -1f;
                    if (_fade != null) _fade.gameObject.SetActive(false);
                }
                else if (_fade != null)
                {
                    // Alpha reaches 1 at 65% of the intro: with introTime 1, the screen is fully
                    // black at 0.65 s, stays black, and is hidden at 1 s.
                    _fade.color = new Color(0f, 0f, 0f, Mathf.Clamp01(_introSpent / (_introTime * 0.65f)));
                }
            }

            // While a toast is showing, time counts down. Once it runs out, the box is hidden and
            // the next queued toast, if any, is shown in the same frame.
            if (_toastLeft > 0f)
            {
                _toastLeft -= deltaTime;
                if (_toastLeft > 0f) return;
                if (_toastBox != null) _toastBox.SetActive(false);
            }
            if (_toasts.Count == 0) return;
            // The canvas is built here, not in Toast, so text can be queued before any UI exists.
            Ensure();
            _toastText.text = _toasts.Dequeue();
            _toastBox.SetActive(true);
            _toastLeft = ToastSeconds;
        }

        /// <summary>热更层的画布（窗口 HotWindow 都挂在它下面）。</summary>
        public static Transform Root { get { Ensure(); return _root.transform; } }

        /// <summary>
        /// A bundled font is tried first, with the engine's built-in font as fallback; it is looked
        /// up again on each access.
        /// </summary>
        public static Font Font => Resources.Load<Font>("Fonts/FMM1_VonwaonBitmap-Regular") ?? Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");

        static void Ensure()
        {
            // Built only once; DontDestroyOnLoad keeps the canvas and its toast and fade through
            // scene changes.
            if (_root != null) return;
            _root = new GameObject("GameHotfixUi");
            Object.DontDestroyOnLoad(_root);
            var canvas = _root.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // The high sorting order puts this overlay above canvases with a lower order.
            canvas.sortingOrder = 40000;
            var scaler = _root.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1280f, 720f);
            // Scaling is against 1280×720, weighted halfway between width and height.
            scaler.matchWidthOrHeight = 0.5f;

            var fadeGo = new GameObject("IntroFade", typeof(RectTransform));
            fadeGo.transform.SetParent(_root.transform, false);
            var fadeRt = (RectTransform)fadeGo.transform;
            fadeRt.anchorMin = Vector2.zero;
            fadeRt.anchorMax = Vector2.one;
            fadeRt.offsetMin = Vector2.zero;
            fadeRt.offsetMax = Vector2.zero;
            _fade = fadeGo.AddComponent<Image>();
            // The fade does not take raycasts, so it never blocks clicks on the game during the
            // intro.
            _fade.raycastTarget = false;
            fadeGo.SetActive(false);

            _toastBox = new GameObject("Toast", typeof(RectTransform));
            _toastBox.transform.SetParent(_root.transform, false);
            var boxRt = (RectTransform)_toastBox.transform;
            // The toast is centred horizontally at 80% of the screen height, with a fixed 760×84
            // box.
            boxRt.anchorMin = boxRt.anchorMax = new Vector2(0.5f, 0.8f);
            boxRt.sizeDelta = new Vector2(760f, 84f);
            var bg = _toastBox.AddComponent<Image>();
            bg.color = new Color(0f, 0f, 0f, 0.72f);
            bg.raycastTarget = false;

            var textGo = new GameObject("Text", typeof(RectTransform));
            textGo.transform.SetParent(_toastBox.transform, false);
            var textRt = (RectTransform)textGo.transform;
            textRt.anchorMin = Vector2.zero;
            textRt.anchorMax = Vector2.one;
            textRt.offsetMin = new Vector2(16f, 4f);
            textRt.offsetMax = new Vector2(-16f, -4f);
            _toastText = textGo.AddComponent<Text>();
            _toastText.font = Font;
            _toastText.fontSize = 24;
            _toastText.color = Color.white;
            _toastText.alignment = TextAnchor.MiddleCenter;
            _toastText.raycastTarget = false;
            _toastBox.SetActive(false);
        }
    }
}
