// Stand-in for the Unity engine's sound, kept plain: nothing is heard. A clip has a name and a
// length; a source's time runs with the frames, and a clip that does not loop stops at its end.
// Play prints "sound: <clip>".
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        private float m_length;

        public float length { get { return m_length; } }

        /// <summary>
        /// A silent clip of lengthSamples / frequency seconds.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.m_length = (float)lengthSamples / frequency;
            return clip;
        }
    }

    public class AudioSource : Behaviour
    {
        [SerializeField]
        private AudioClip m_clip;
        [SerializeField]
        private float m_volume = 1.0f;
        [SerializeField]
        private float m_pitch = 1.0f;
        [SerializeField]
        private bool m_loop;
        private bool m_playing;

        public AudioClip clip { get { return m_clip; } set { m_clip = value; } }
        public float volume { get { return m_volume; } set { m_volume = Mathf.Clamp01(value); } }
        public float pitch { get { return m_pitch; } set { m_pitch = value; } }
        public bool loop { get { return m_loop; } set { m_loop = value; } }
        public float time { get; set; }
        public bool isPlaying { get { return m_playing; } }

        public void Play()
        {
            m_playing = (m_clip != null);
            if (m_playing)
            {
                Console.WriteLine("sound: " + m_clip.name);
            }
        }

        public void Stop()
        {
            m_playing = false;
            time = 0.0f;
        }

        internal void Advance(float dt)
        {
            if (!m_playing || !gameObject.activeInHierarchy)
            {
                return;
            }
            time += dt * Math.Abs(m_pitch);
            if (time >= m_clip.length)
            {
                if (m_loop && m_clip.length > 0.0f)
                {
                    time = Mathf.Repeat(time, m_clip.length);
                }
                else
                {
                    Stop();
                }
            }
        }
    }
}
