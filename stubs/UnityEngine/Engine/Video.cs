// Stand-in for UnityEngine.Video: VideoClip (art: a placeholder clip lasts 0 s) and VideoPlayer. Nothing is decoded
// or shown; the player keeps its settings and runs its clock on the frame loop: Prepare completes at the next frame
// (prepareCompleted), a playing clip advances with the game's time, raises frameReady for each new frame when asked,
// and stops at its end unless it loops. The player is a MonoBehaviour here only so that the frame loop advances it.
using System;

namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip = 0 }
    public enum VideoRenderMode { RenderTexture = 2 }
    public enum VideoAspectRatio { FitInside = 3 }
    public enum VideoTimeUpdateMode { UnscaledGameTime = 2 }
    public enum VideoAudioOutputMode { AudioSource = 1 }

    public sealed class VideoClip : Object, IArtAsset
    {
        internal double m_Length;
        internal double m_FrameRate = 30.0;
        VideoClip() { }
    }

    public sealed class VideoPlayer : MonoBehaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);
        public delegate void FrameReadyEventHandler(VideoPlayer source, long frameIdx);

        public event EventHandler prepareCompleted;
        public event ErrorEventHandler errorReceived;
        public event FrameReadyEventHandler frameReady;

        VideoClip m_Clip;
        bool m_PlayOnAwake = true, m_IsLooping, m_WaitForFirstFrame = true, m_SkipOnDrop = true, m_SendFrameReadyEvents;
        VideoSource m_Source;
        VideoRenderMode m_RenderMode;
        RenderTexture m_TargetTexture;
        VideoAspectRatio m_AspectRatio;
        VideoTimeUpdateMode m_TimeUpdateMode;
        VideoAudioOutputMode m_AudioOutputMode;
        ushort m_AudioTrackCount;
        bool m_AudioTrackEnabled = true;
        AudioSource m_AudioTarget;

        [NonSerialized] bool m_Preparing, m_Prepared, m_Playing, m_Paused;
        [NonSerialized] double m_Time;
        [NonSerialized] long m_Frame = -1;

        VideoPlayer() { }

        public VideoClip clip
        {
            get { return m_Clip; }
            set
            {
                if (m_Clip == value) return;
                m_Clip = value;
                m_Preparing = m_Prepared = m_Playing = m_Paused = false;
                m_Time = 0;
                m_Frame = -1;
            }
        }
        public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }
        public VideoSource source { get { return m_Source; } set { m_Source = value; } }
        public VideoRenderMode renderMode { get { return m_RenderMode; } set { m_RenderMode = value; } }
        public RenderTexture targetTexture { get { return m_TargetTexture; } set { m_TargetTexture = value; } }
        public bool isLooping { get { return m_IsLooping; } set { m_IsLooping = value; } }
        public bool waitForFirstFrame { get { return m_WaitForFirstFrame; } set { m_WaitForFirstFrame = value; } }
        public bool skipOnDrop { get { return m_SkipOnDrop; } set { m_SkipOnDrop = value; } }
        public VideoAspectRatio aspectRatio { get { return m_AspectRatio; } set { m_AspectRatio = value; } }
        public VideoTimeUpdateMode timeUpdateMode { get { return m_TimeUpdateMode; } set { m_TimeUpdateMode = value; } }
        public VideoAudioOutputMode audioOutputMode { get { return m_AudioOutputMode; } set { m_AudioOutputMode = value; } }
        public ushort controlledAudioTrackCount { get { return m_AudioTrackCount; } set { m_AudioTrackCount = value; } }
        public bool sendFrameReadyEvents { get { return m_SendFrameReadyEvents; } set { m_SendFrameReadyEvents = value; } }

        /// <summary>
        /// Only track 0 is kept, and any other index is ignored. Unity keeps a setting for each
        /// track below controlledAudioTrackCount.
        /// </summary>
        public void EnableAudioTrack(ushort trackIndex, bool enabled) { if (trackIndex == 0) m_AudioTrackEnabled = enabled; }
        public void SetTargetAudioSource(ushort trackIndex, AudioSource source) { if (trackIndex == 0) m_AudioTarget = source; }

        public bool isPrepared { get { return m_Prepared; } }
        public bool isPlaying { get { return m_Playing && !m_Paused; } }
        public double time { get { return m_Time; } }
        public long frame { get { return m_Frame; } }

        public void Prepare()
        {
            if (m_Prepared || m_Preparing) return;
            m_Preparing = true;
        }

        /// <summary>Starts (or resumes) playback; an unprepared player prepares first, as in Unity.</summary>
        public void Play()
        {
            if (m_Clip == null)
            {
                errorReceived?.Invoke(this, "VideoPlayer cannot play: no clip");
                return;
            }
            Prepare();
            m_Playing = true;
            m_Paused = false;
        }

        public void Pause()
        {
            if (m_Playing) m_Paused = true;
        }

        public void Stop()
        {
            m_Playing = m_Paused = m_Preparing = m_Prepared = false;
            m_Time = 0;
            m_Frame = -1;
        }

        // Unity starts a player with playOnAwake when it becomes active with a clip
        void OnEnable()
        {
            if (m_PlayOnAwake && m_Clip != null) Play();
        }

        void Update()
        {
            if (m_Preparing)
            {
                m_Preparing = false;
                m_Prepared = true;
                prepareCompleted?.Invoke(this);
                if (!m_Playing || m_Paused) return;
            }
            if (!m_Prepared || !m_Playing || m_Paused || m_Clip == null) return;

            double dt = m_TimeUpdateMode == VideoTimeUpdateMode.UnscaledGameTime ? Time.unscaledDeltaTime : Time.deltaTime;
            if (m_Frame >= 0) m_Time += dt;
            double length = m_Clip.m_Length;
            if (m_Time >= length && m_Frame >= 0)
            {
                if (m_IsLooping) m_Time = length > 0 ? m_Time % length : 0;
                else
                {
                    m_Time = length;
                    m_Playing = false;
                    return;
                }
            }
            // Frames follow the clock alone, and skipOnDrop and waitForFirstFrame are only stored.
            // A long frame therefore jumps over frame indices, and frameReady fires only for the
            // index reached. Unity with skipOnDrop off presents every frame in turn.
            long f = (long)Math.Floor(m_Time * m_Clip.m_FrameRate);
            if (f != m_Frame)
            {
                m_Frame = f;
                if (m_SendFrameReadyEvents) frameReady?.Invoke(this, f);
            }
        }
    }
}
