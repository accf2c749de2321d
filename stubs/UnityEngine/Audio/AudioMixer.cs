// Stand-in for UnityEngine.Audio (the Unity engine): audio mixers holding their exposed parameters.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private Dictionary<string, float> m_Parameters = new Dictionary<string, float>();
        private Dictionary<string, AudioMixerSnapshot> m_Snapshots = new Dictionary<string, AudioMixerSnapshot>();

        public AudioMixer() { }

        public bool SetFloat(string name, float value)
        {
            // Any name is accepted and true is returned; Unity returns false for a name that is
            // not an exposed parameter.
            m_Parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            return m_Parameters.TryGetValue(name, out value);
        }

        /// Snapshots are made on first request, named as asked.
        public AudioMixerSnapshot FindSnapshot(string name)
        {
            AudioMixerSnapshot snapshot;
            if (!m_Snapshots.TryGetValue(name, out snapshot))
            {
                snapshot = new AudioMixerSnapshot();
                snapshot.name = name;
                m_Snapshots[name] = snapshot;
            }
            return snapshot;
        }
    }

    public class AudioMixerSnapshot : Object
    {
        public AudioMixerSnapshot() { }
    }
}
