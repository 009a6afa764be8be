/*
 * Plays a looping video clip for one skin pool into an offscreen 720×200 render texture shown by a
 * RawImage, with a caption along the top. Configure must run first: it builds the image and
 * caption, loads an optional poster, timeline and clip from Resources, and starts preparing the
 * video. Once prepared, playback runs only while none of the manual, focus or application pause
 * flags is set and the component is active, and SyncPause reapplies that rule whenever a flag
 * changes. Update relabels the caption from the timeline as playback advances, and Dispose, also
 * run on destroy, detaches the player and frees the texture.
 */
using System;
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.UI;

namespace TorsaVia.WorldBoss
{
    public sealed class WorldBossSkinLotteryPreview : MonoBehaviour
    {
        public const int Width = 720;
        public const int Height = 200;
        private VideoPlayer player;
        private AudioSource audio;
        private RawImage image;
        private Text label;
        private RenderTexture surface;
        private SkinLotteryPreviewTimeline timeline;
        private string skin;
        private bool manualPause, focusLost, applicationPaused, disposed;
        public bool Prepared => player != null && player.isPrepared;
        public bool Playing => player != null && player.isPlaying;
        public long Frame => player == null ? -1L : player.frame;
        /// <summary>
        /// Four bytes per pixel for ARGB32, so the 720×200 surface reports 576,000.
        /// </summary>
        public long SurfaceBytes => surface == null ? 0L : (long)surface.width * surface.height * 4L;

        public void Configure(string pool)
        {
            // Unknown pools throw before any object or component is created.
            if (Array.IndexOf(WorldBossSkinLotteryScene.Pools, pool) < 0) throw new ArgumentException("Unknown skin preview");
            skin = WorldBossVehicleSkins.SkinName(pool);
            var visual = new GameObject("AttackPreview", typeof(RectTransform), typeof(RawImage));
            var rect = visual.GetComponent<RectTransform>(); rect.SetParent(transform, false);
            rect.anchorMin = Vector2.zero; rect.anchorMax = Vector2.one; rect.offsetMin = rect.offsetMax = Vector2.zero;
            image = visual.GetComponent<RawImage>(); image.raycastTarget = false; image.color = Color.white;
            surface = new RenderTexture(Width, Height, 0, RenderTextureFormat.ARGB32)
            { name = "SkinLotteryPreviewSurface", antiAliasing = 1, useMipMap = false, autoGenerateMips = false };
            // The poster, if present, shows until the first video frame arrives; without it the
            // surface is shown from the start.
            surface.Create(); image.texture = (Texture)Resources.Load<Texture2D>("VehicleSkins/LotteryPreview/" + pool + "-poster") ?? surface;
            var text = new GameObject("PreviewAttackName", typeof(RectTransform), typeof(Text));
            var textRect = text.GetComponent<RectTransform>(); textRect.SetParent(transform, false);
            textRect.anchorMin = textRect.anchorMax = new Vector2(.5f, 1f); textRect.pivot = new Vector2(.5f, 1f);
            textRect.anchoredPosition = new Vector2(0f, -3); textRect.sizeDelta = new Vector2(710f, 24f);
            label = text.GetComponent<Text>(); label.font = Resources.Load<Font>("Fonts/FMM1_VonwaonBitmap-Regular") ?? Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            label.fontSize = 19; label.alignment = TextAnchor.MiddleCenter; label.color = Color.white; label.raycastTarget = false;
            label.text = skin + " · 攻击演示";
            var asset = Resources.Load<TextAsset>("VehicleSkins/LotteryPreview/" + pool + "-timeline");
            // Without a timeline asset, Update returns early and the caption keeps its initial
            // text.
            if (asset != null) timeline = JsonUtility.FromJson<SkinLotteryPreviewTimeline>(asset.text);
            audio = gameObject.AddComponent<AudioSource>(); audio.playOnAwake = false; audio.spatialBlend = 0f; audio.loop = false; audio.volume = 1f;
            player = gameObject.AddComponent<VideoPlayer>();
            player.playOnAwake = false; player.source = VideoSource.VideoClip; player.renderMode = VideoRenderMode.RenderTexture;
            player.targetTexture = surface; player.isLooping = true; player.waitForFirstFrame = true; player.skipOnDrop = true;
            // Unscaled time keeps the video advancing even when the game's time scale is zero.
            player.aspectRatio = VideoAspectRatio.FitInside; player.timeUpdateMode = VideoTimeUpdateMode.UnscaledGameTime;
            player.audioOutputMode = VideoAudioOutputMode.AudioSource; player.controlledAudioTrackCount = 1; player.EnableAudioTrack(0, true);
            player.SetTargetAudioSource(0, audio); player.sendFrameReadyEvents = true;
            player.frameReady += OnFrame; player.prepareCompleted += OnPrepared; player.errorReceived += OnError;
            player.clip = Resources.Load<VideoClip>("VehicleSkins/LotteryPreview/" + pool);
            // A missing clip goes straight to the error path; the player is never prepared, so
            // SyncPause leaves it idle.
            if (player.clip == null) OnError(player, ""); else player.Prepare();
        }

        /// <summary>
        /// Only the first frame matters: it swaps the poster for the live surface, then turns frame
        /// events off.
        /// </summary>
        private void OnFrame(VideoPlayer source, long frame) { if (!disposed) { if (image != null) image.texture = surface; source.sendFrameReadyEvents = false; } }
        private void OnPrepared(VideoPlayer source) { if (disposed) return; if (!manualPause && !focusLost && !applicationPaused && isActiveAndEnabled) source.Play(); }
        private void OnError(VideoPlayer source, string message) { if (label != null) label.text = "攻击演示暂不可用，抽奖不受影响"; if (audio != null) audio.Stop(); }
        private void Update()
        {
            if (disposed || player == null || label == null || timeline == null || timeline.ends == null) return;
            // Picks the first segment whose end time has not been reached, capped at the last one.
            // Example: ends [2, 5, 9] with time 6 give index 2, and time 12 also gives 2 because
            // the loop stops at the last index.
            var index = 0; while (index < timeline.ends.Length - 1 && player.time >= timeline.ends[index]) index++;
            if (timeline.labels != null && index < timeline.labels.Length) label.text = skin + " · " + timeline.labels[index] + "演示";
        }
        public void SetPaused(bool value) { manualPause = value; SyncPause(); }
        private void OnApplicationFocus(bool focused) { focusLost = !focused; SyncPause(); }
        private void OnApplicationPause(bool value) { applicationPaused = value; SyncPause(); }
        /// <summary>
        /// A clip not yet prepared is prepared again on enable, and OnPrepared then decides whether
        /// to play; otherwise the pause rule is reapplied.
        /// </summary>
        private void OnEnable() { if (!disposed && player != null && !player.isPrepared && player.clip != null) player.Prepare(); else SyncPause(); }
        private void OnDisable() { if (player != null) player.Pause(); }
        private void SyncPause()
        {
            if (disposed || player == null || !player.isPrepared) return;
            if (manualPause || focusLost || applicationPaused || !isActiveAndEnabled) player.Pause(); else player.Play();
        }
        public void Dispose()
        {
            // The flag makes repeated calls do nothing and stops callbacks, Update and SyncPause
            // from touching released objects.
            if (disposed) return; disposed = true;
            if (player != null)
            {
                player.frameReady -= OnFrame; player.prepareCompleted -= OnPrepared; player.errorReceived -= OnError;
                player.Pause(); player.Stop(); player.enabled = false; player.targetTexture = null; player.clip = null;
            }
            if (audio != null) { audio.mute = true; audio.Stop(); audio.enabled = false; }
            if (image != null) image.texture = null;
            // Release frees the texture's GPU memory; Destroy removes the texture object itself.
            if (surface != null) { surface.Release(); Destroy(surface); surface = null; }
        }
        private void OnDestroy() { Dispose(); }
    }
}
