/*
 * Keeps the visible width equal to the starting view at 16:9 by scaling orthographic size by 16:9
 * over the current aspect, reapplied whenever the aspect changes; a 32:9 screen halves the size.
 */
using UnityEngine;

public class CameraMenu : MonoBehaviour
{
    float m_orthographicSizeStart;
    float m_aspect;

    // Use this for initialization
    void Start()
    {
        m_orthographicSizeStart = camera.orthographicSize;
        m_aspect = camera.aspect;
        camera.orthographicSize = m_orthographicSizeStart / (m_aspect / (16.0f / 9.0f));
    }

    // Update is called once per frame
    void Update()
    {
        if (m_aspect != camera.aspect)
        {
            m_aspect = camera.aspect;
            camera.orthographicSize = m_orthographicSizeStart / (m_aspect / (16.0f / 9.0f));
        }
    }
}
