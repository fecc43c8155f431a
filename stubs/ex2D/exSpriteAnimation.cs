// Replacement for ex2D (sprite animation): own code, worked out from the game's calls. A clip has
// a length, plays once or loops, shows its frames' sprite indices in turn and sends its events (a
// method name and an object argument at a time) as messages when the playhead passes them.
using System.Collections.Generic;
using UnityEngine;

public class exSpriteAnimClip : ScriptableObject
{
    [System.Serializable]
    public class FrameInfo
    {
        public int index;
    }

    [System.Serializable]
    public class EventInfo
    {
        public float time;
        public string methodName;
        public Object objectParam;
    }

    public float length = 1.0f;
    public WrapMode wrapMode = WrapMode.Once;
    public List<FrameInfo> frameInfos = new List<FrameInfo>();
    public List<EventInfo> eventInfos = new List<EventInfo>();
}

public class exSpriteAnimState
{
    public exSpriteAnimClip clip;
    public string name;
    public float length;
    public float time;
}

public class exSpriteAnimation : MonoBehaviour
{
    public List<exSpriteAnimClip> animations = new List<exSpriteAnimClip>();

    private Dictionary<exSpriteAnimClip, exSpriteAnimState> m_states = new Dictionary<exSpriteAnimClip, exSpriteAnimState>();
    private exSpriteAnimState m_current;

    public exSpriteAnimState AddAnimation(exSpriteAnimClip clip)
    {
        if (!animations.Contains(clip))
        {
            animations.Add(clip);
        }
        return GetState(clip);
    }

    public void RemoveAnimation(exSpriteAnimClip clip)
    {
        animations.Remove(clip);
        if (m_current != null && m_current.clip == clip)
        {
            m_current = null;
        }
    }

    public void Play(string name)
    {
        Play(name, 0);
    }

    /// <summary>
    /// Frames split the clip's length evenly. An unknown name stops what was playing.
    /// </summary>
    public void Play(string name, int frame)
    {
        exSpriteAnimClip clip = animations.Find(c => c && c.name == name);
        m_current = (clip != null) ? GetState(clip) : null;
        if (m_current != null)
        {
            m_current.time = frame * clip.length / Mathf.Max(1, clip.frameInfos.Count);
            ShowFrame();
        }
    }

    public bool IsPlaying(string name = "")
    {
        return m_current != null && (string.IsNullOrEmpty(name) || m_current.name == name);
    }

    public exSpriteAnimState GetCurrentAnimation()
    {
        return m_current;
    }

    private exSpriteAnimState GetState(exSpriteAnimClip clip)
    {
        exSpriteAnimState state;
        if (!m_states.TryGetValue(clip, out state))
        {
            state = new exSpriteAnimState { clip = clip, name = clip.name, length = clip.length };
            m_states[clip] = state;
        }
        return state;
    }

    private void Update()
    {
        if (m_current == null)
        {
            return;
        }
        exSpriteAnimState state = m_current;
        float from = state.time;
        float to = from + Time.deltaTime;
        if (to >= state.length && state.clip.wrapMode == WrapMode.Loop && state.length > 0.0f)
        {
            SendEvents(state.clip, from, state.length + 1.0f);
            from = 0.0f;
            to -= state.length;
        }
        state.time = Mathf.Min(to, state.length);
        SendEvents(state.clip, from, to);
        if (to >= state.length && state.clip.wrapMode != WrapMode.Loop && m_current == state)
        {
            m_current = null;
        }
        ShowFrame();
    }

    private void SendEvents(exSpriteAnimClip clip, float from, float to)
    {
        foreach (exSpriteAnimClip.EventInfo e in clip.eventInfos)
        {
            if (e.time >= from && e.time < to)
            {
                gameObject.SendMessage(e.methodName, e.objectParam, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    private void ShowFrame()
    {
        exSprite sprite = GetComponent<exSprite>();
        if (m_current == null || sprite == null || m_current.clip.frameInfos.Count == 0)
        {
            return;
        }
        int frame = System.Math.Min((int)(m_current.time / m_current.length * m_current.clip.frameInfos.Count), m_current.clip.frameInfos.Count - 1);
        sprite.SetSprite(sprite.atlas, m_current.clip.frameInfos[frame].index);
    }
}
