// Stand-in for UnityEngine's audio: AudioClip (art: a placeholder clip is silent and 0 s long), AudioSource and
// AudioListener. No sound is made; a source keeps its settings and a play position that runs on the simulated clock
// (Time.realtimeSinceStartup, scaled by pitch), so isPlaying, time and timeSamples read back as in Unity.
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object, IArtAsset
    {
        int m_Samples;
        int m_Frequency = 44100;

        AudioClip() { }

        public int frequency { get { return m_Frequency; } }
        public float length { get { return m_Frequency > 0 ? (float)m_Samples / m_Frequency : 0f; } }
    }

    public sealed class AudioListener : Behaviour
    {
        static float s_Volume = 1f;
        AudioListener() { }
        public static float volume { get { return s_Volume; } set { s_Volume = Mathf.Clamp01(value); } }
    }

    public sealed class AudioSource : Behaviour
    {
        AudioClip m_Clip;
        float m_Volume = 1f, m_Pitch = 1f, m_SpatialBlend;
        bool m_Loop, m_Mute, m_PlayOnAwake = true;
        int m_Priority = 128;
        Audio.AudioMixerGroup m_Output;

        [NonSerialized] bool m_Playing, m_Paused;
        [NonSerialized] float m_Position;      // seconds into the clip when m_Clock was taken
        [NonSerialized] double m_Clock;
        [NonSerialized] double m_OneShotsUntil;

        AudioSource() { }

        static double Now { get { return Time.realtimeSinceStartupAsDouble; } }

        public AudioClip clip { get { return m_Clip; } set { if (m_Clip != value) Stop(); m_Clip = value; } }
        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        public bool mute { get { return m_Mute; } set { m_Mute = value; } }
        public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }
        public int priority { get { return m_Priority; } set { m_Priority = Mathf.Clamp(value, 0, 256); } }
        public float spatialBlend { get { return m_SpatialBlend; } set { m_SpatialBlend = Mathf.Clamp01(value); } }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get { return m_Output; } set { m_Output = value; } }

        public float pitch
        {
            get { return m_Pitch; }
            set { Rebase(); m_Pitch = value; }
        }

        /// <summary>Play position in seconds; a clip that played to its end (and does not loop) stops and rewinds.</summary>
        public float time
        {
            get { Advance(); return m_Position; }
            set
            {
                float len = m_Clip != null ? m_Clip.length : 0f;
                m_Position = Mathf.Clamp(value, 0f, len);
                m_Clock = Now;
            }
        }

        public int timeSamples
        {
            get { return m_Clip != null ? (int)(time * m_Clip.frequency) : 0; }
            set { if (m_Clip != null && m_Clip.frequency > 0) time = (float)value / m_Clip.frequency; }
        }

        public bool isPlaying
        {
            get
            {
                Advance();
                return m_Playing && !m_Paused || Now < m_OneShotsUntil;
            }
        }

        void Advance()
        {
            if (!m_Playing || m_Paused) return;
            double now = Now;
            float len = m_Clip != null ? m_Clip.length : 0f;
            float pos = m_Position + (float)((now - m_Clock) * m_Pitch);
            m_Clock = now;
            if (len <= 0f) pos = 0f;
            else if (m_Loop) pos %= len;
            if (!m_Loop && pos >= len)
            {
                m_Playing = false;
                pos = 0f;
            }
            m_Position = pos;
        }

        void Rebase() { Advance(); m_Clock = Now; }

        public void Play()
        {
            if (m_Clip == null) return;
            if (m_Playing) m_Position = 0f;
            m_Playing = true;
            m_Paused = false;
            m_Clock = Now;
        }

        public void Stop()
        {
            m_Playing = false;
            m_Paused = false;
            m_Position = 0f;
            m_OneShotsUntil = 0;
        }

        public void Pause()
        {
            if (!m_Playing || m_Paused) return;
            Advance();
            m_Paused = m_Playing;
        }

        public void UnPause()
        {
            if (!m_Paused) return;
            m_Paused = false;
            m_Clock = Now;
        }

        public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) return;
            double pitch = Math.Abs(m_Pitch) > 1e-6 ? Math.Abs(m_Pitch) : 1e-6;
            m_OneShotsUntil = Math.Max(m_OneShotsUntil, Now + clip.length / pitch);
        }

        /// <summary>As Unity: a temporary "One shot audio" object plays the clip and is destroyed when it ends.</summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            if (clip == null) return;
            var go = new GameObject("One shot audio");
            go.transform.position = position;
            var source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.spatialBlend = 1f;
            source.volume = volume;
            source.Play();
            Destroy(go, clip.length * (Time.timeScale < 0.01f ? 0.01f : Time.timeScale));
        }
    }
}

namespace UnityEngine.Audio
{
    /// <summary>Stand-in for a mixer group asset: only passed from one source to another.</summary>
    public class AudioMixerGroup : Object
    {
        AudioMixerGroup() { }
    }
}
