using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A sound cue: SystemAudio plays one of its sounds at random. A cue with no sounds plays nothing.
/// </summary>
public class AudioCue : MonoBehaviour
{
    public List<AudioClip> m_sounds = new List<AudioClip>();
}
