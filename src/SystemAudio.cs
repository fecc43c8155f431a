using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Plays cues on sources of its own, kept across scene loads with SystemMain. Each sound gets a
/// GameObject named after its clip; finished sources are cleared away. Music loops and cross-fades.
/// </summary>
public class SystemAudio : Singleton<SystemAudio>
{
    private class Fade
    {
        public float m_target;
        public float m_speed;
    }

    private List<AudioSource> m_sources = new List<AudioSource>();
    private Dictionary<AudioSource, Fade> m_fades = new Dictionary<AudioSource, Fade>();

    private AudioCue m_musicCue;
    private AudioSource m_music;

    /// <summary>
    /// One of the cue's sounds at random. A null cue or one with no sounds plays nothing and gives
    /// null.
    /// </summary>
    public static AudioSource Play(AudioCue cue)
    {
        if (cue == null || cue.m_sounds.Count == 0)
        {
            return null;
        }

        AudioClip clip = cue.m_sounds[Random.Range(0, cue.m_sounds.Count)];
        GameObject obj = new GameObject(clip.name);
        obj.transform.parent = Instance.transform;

        AudioSource source = obj.AddComponent<AudioSource>();
        source.clip = clip;
        source.Play();
        Instance.m_sources.Add(source);
        return source;
    }

    public static AudioSource Play(AudioCue cue, Transform emitter)
    {
        AudioSource source = Play(cue);
        if (source != null)
        {
            source.transform.position = emitter.position;
        }
        return source;
    }

    public static AudioSource PlayWithVolumePitch(AudioCue cue, float volume, float pitch)
    {
        AudioSource source = Play(cue);
        if (source != null)
        {
            source.volume *= volume;
            source.pitch *= pitch;
        }
        return source;
    }

    /// <summary>
    /// Loops the cue as the music. The new track starts at the playing track's time, and the two
    /// cross-fade over the given time. The same cue again changes nothing.
    /// </summary>
    public static void PlayMusicSynced(AudioCue cue, float time)
    {
        SystemAudio system = Instance;
        if (cue == system.m_musicCue)
        {
            return;
        }

        AudioSource old = system.m_music;
        system.m_musicCue = cue;
        system.m_music = Play(cue);
        if (system.m_music != null)
        {
            system.m_music.loop = true;
            system.m_music.volume = 0.0f;
            if (old != null)
            {
                system.m_music.time = Mathf.Repeat(old.time, system.m_music.clip.length);
            }
            system.FadeTo(system.m_music, 1.0f, time);
        }
        StopFade(old, time);
    }

    /// <summary>
    /// Fades the source out, then stops it. A null or stopped source is left alone.
    /// </summary>
    public static void StopFade(AudioSource source, float time)
    {
        if (source != null && source.isPlaying)
        {
            Instance.FadeTo(source, 0.0f, time);
        }
    }

    private void FadeTo(AudioSource source, float target, float time)
    {
        m_fades[source] = new Fade { m_target = target, m_speed = (time > 0.0f) ? 1.0f / time : float.MaxValue };
    }

    private void Awake()
    {
        SetSingleton();
    }

    private void Update()
    {
        foreach (KeyValuePair<AudioSource, Fade> fade in new List<KeyValuePair<AudioSource, Fade>>(m_fades))
        {
            AudioSource source = fade.Key;
            source.volume = Mathf.MoveTowards(source.volume, fade.Value.m_target, fade.Value.m_speed * Time.deltaTime);
            if (source.volume == fade.Value.m_target)
            {
                m_fades.Remove(source);
                if (fade.Value.m_target <= 0.0f)
                {
                    source.Stop();
                }
            }
        }

        for (int i = m_sources.Count - 1; i >= 0; --i)
        {
            if (!m_sources[i].isPlaying)
            {
                m_fades.Remove(m_sources[i]);
                Destroy(m_sources[i].gameObject);
                m_sources.RemoveAt(i);
            }
        }
    }
}
