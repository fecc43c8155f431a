using UnityEngine;

/// <summary>
/// One registered instance per system type. The first live object to register wins; one that has
/// been destroyed (a scene reload) counts as none, so the next scene's copy takes its place.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    protected static T m_instance = null;

    public static T Instance
    {
        get { return m_instance; }
    }

    public static T Get
    {
        get { return m_instance; }
    }

    protected void SetSingleton()
    {
        if (m_instance == null)
        {
            m_instance = this as T;
        }
    }
}
