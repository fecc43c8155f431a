/*
 * Per-state action that sends a state name to another object and plays a clip on its
 * exSpriteAnimation.
 */
using UnityEngine;
using System;

[Serializable]
public class AnimStateActionAnimate
{
    [UnityEngine.SerializeField]
    public GameObject m_object = null;
    [UnityEngine.HideInInspector]
    public exSpriteAnimation m_animatedObject;

    [UnityEngine.SerializeField]
    public exSpriteAnimClip m_animation = null;
    [UnityEngine.SerializeField]
    public string m_state;
}
