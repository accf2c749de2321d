// Stand-in for UnityEngine (the Unity engine): audio sources, clips, listener and filters (nothing is heard).
namespace UnityEngine
{
    public class AudioClip : Object
    {
        /// A clip loaded as a blank placeholder lasts one second.
        public float length = 1f;

        public AudioClip() { }
    }

    public static class AudioListener
    {
        public static bool pause;
        public static float volume = 1f;
    }

    /// Plays for its clip's length (divided by the pitch) from Play(), or from the first check after its object is
    /// activated when playOnAwake is set; reports not playing while the listener is paused unless it ignores the pause.
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool mute;
        public bool playOnAwake = true;
        public bool ignoreListenerPause;
        public float spatialBlend;
        public float minDistance = 1f;
        public float maxDistance = 500f;
        public Audio.AudioMixerGroup outputAudioMixerGroup;
        [NoClone] private bool m_Playing;
        [NoClone] private bool m_Paused;
        [NoClone] private bool m_AwakeChecked;
        [NoClone] private float m_StartTime;
        [NoClone] private float m_PausedAt;

        public AudioSource() { }

        public bool isPlaying
        {
            get
            {
                if (!m_AwakeChecked && isActiveAndEnabled)
                {
                    m_AwakeChecked = true;
                    if (playOnAwake && !m_Playing)
                    {
                        Play();
                    }
                }
                if (!m_Playing || m_Paused || (AudioListener.pause && !ignoreListenerPause))
                {
                    return false;
                }
                if (!loop && clip != null && (Time.unscaledTime - m_StartTime) * Mathf.Abs(pitch) >= clip.length)
                {
                    m_Playing = false;
                }
                return m_Playing;
            }
        }

        public float time
        {
            get
            {
                if (!m_Playing || clip == null)
                {
                    return 0f;
                }
                float elapsed = ((m_Paused ? m_PausedAt : Time.unscaledTime) - m_StartTime) * Mathf.Abs(pitch);
                return loop ? elapsed % clip.length : Mathf.Min(elapsed, clip.length);
            }
            set
            {
                m_StartTime = (m_Paused ? m_PausedAt : Time.unscaledTime) - value / Mathf.Max(Mathf.Abs(pitch), 0.0001f);
            }
        }

        public void Play()
        {
            m_AwakeChecked = true;
            m_Paused = false;
            m_Playing = clip != null;
            m_StartTime = Time.unscaledTime;
        }

        public void PlayOneShot(AudioClip clip)
        {
            PlayOneShot(clip, 1f);
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip != null && !isPlaying)
            {
                AudioClip previous = this.clip;
                this.clip = clip;
                Play();
                this.clip = previous;
            }
        }

        public void Stop()
        {
            m_AwakeChecked = true;
            m_Playing = false;
            m_Paused = false;
        }

        public void Pause()
        {
            if (m_Playing && !m_Paused)
            {
                m_Paused = true;
                m_PausedAt = Time.unscaledTime;
            }
        }

        public void UnPause()
        {
            if (m_Paused)
            {
                m_Paused = false;
                m_StartTime += Time.unscaledTime - m_PausedAt;
            }
        }
    }

    public class AudioReverbFilter : Behaviour
    {
        public float room = -1000f;

        public AudioReverbFilter() { }
    }

    public class AudioEchoFilter : Behaviour
    {
        public float delay = 500f;
        public float decayRatio = 0.5f;

        public AudioEchoFilter() { }
    }
}
