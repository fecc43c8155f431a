/*
 * Serializable description of one AnimStateMachine state: its clip and sound, the objects it
 * toggles or drives on entry, and when and to which state it moves on by itself.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[System.Serializable]
public class AnimState
{
    [System.Flags]
    public enum eStates    
    {
        State0 = (1 << 0),
        State1 = (1 << 1),
        State2 = (1 << 2),
        State3 = (1 << 3),
        State4 = (1 << 4),
        State5 = (1 << 5),
        State6 = (1 << 6),
        State7 = (1 << 7),
        State8 = (1 << 8),
        State9 = (1 << 9),
        State10 = (1 << 10),
    }

    [UnityEngine.SerializeField]
    public string m_name = string.Empty;

    [UnityEngine.SerializeField]
    public MinMaxRange m_transitionOnTime = new MinMaxRange(0.0f);
    [UnityEngine.SerializeField]
    public string m_nextState = string.Empty;
    [HideInInspector]
    public int m_nextStateId = -1;

    [BitMask(typeof(eStates)), UnityEngine.SerializeField]
    public eStates m_allowedTransitions = (eStates)(~0);

    [UnityEngine.SerializeField]
    public exSpriteAnimClip m_animation = null;
    [UnityEngine.SerializeField]
    public AudioCue m_sound = null;
    [UnityEngine.SerializeField]
    public bool m_transitionOnFinish = false;
    [UnityEngine.SerializeField]
    public List<GameObject> m_turnOn = null;
    [UnityEngine.SerializeField]
    public List<GameObject> m_turnOff = null;

    [UnityEngine.SerializeField]
    public List<AnimStateActionAnimate> m_animate = null;
}
