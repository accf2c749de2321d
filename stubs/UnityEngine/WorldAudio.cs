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
    }

    /// Plays for its clip's length (divided by the pitch) from Play(), or from the first check after its object is
    /// activated when playOnAwake is set; reports not playing while the listener is paused unless it ignores the pause.
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool playOnAwake = true;
        public bool ignoreListenerPause;
        public float spatialBlend;
        public float minDistance = 1f;
        public float maxDistance = 500f;
        [NoClone] private bool m_Playing;
        [NoClone] private bool m_AwakeChecked;
        [NoClone] private float m_StartTime;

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
                if (!m_Playing || (AudioListener.pause && !ignoreListenerPause))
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

        public void Play()
        {
            m_AwakeChecked = true;
            m_Playing = clip != null;
            m_StartTime = Time.unscaledTime;
        }

        public void Stop()
        {
            m_AwakeChecked = true;
            m_Playing = false;
        }
    }

    public class AudioReverbFilter : Behaviour
    {
        public float room = -1000f;

        public AudioReverbFilter() { }
    }

    public class AudioEchoFilter : Behaviour
    {
        public AudioEchoFilter() { }
    }
}
