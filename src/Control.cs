/*
 * A switch that holds a control type and amount; ToggleSwitch flips it, plays the on or off sound
 * and moves its AnimStateMachine to the matching state. Teleport types act as momentary buttons
 * and always return to off.
 */
using UnityEngine;

public class Control : MonoBehaviour
{
    public enum eType
    {
        WheelsRight,
        WheelsLeft,
        BodyUp,
        BodyDown,
        ThrusterLeft,
        ThrusterRight,
        ThrusterOn,
        ShieldLeft,
        ShieldRight,
        ShieldOn,
        WeaponLeft,
        WeaponRight,
        WeaponOn,
        Teleport1,
        Teleport2,
    }

    public eType m_type;
    public float m_amount;
    public Material m_materialOff;
    public Material m_materialOn;

    [SerializeField]    public exSpriteAnimClip m_animOff;
    [SerializeField]    public exSpriteAnimClip m_animOn;
    bool m_on = false;
    bool m_playerColliding = false;

    AnimStateMachine m_states;

    public Control.eType GetControlType()
    {
        return m_type;
    }

    public bool GetOn()
    {
        return m_on;
    }

	// Use this for initialization
	void Start()
    {
        m_states = GetComponent<AnimStateMachine>();
        if (m_states != null)
        {
            // Assigned clips replace the animations of the machine's On and Off states; an unset
            // clip keeps the existing one.
            if (m_animOn)   m_states.SetStateAnim(m_states.GetStateId("On"), m_animOn);
            if (m_animOff)  m_states.SetStateAnim(m_states.GetStateId("Off"), m_animOff);
        }
	}
	
	/// <summary>
	/// Trigger callbacks set m_playerColliding for any collider, and each physics step clears it
	/// again.
	/// </summary>
	void FixedUpdate()
    {
        if (m_playerColliding)
        {
        }

        m_playerColliding = false;
    }

    void OnTriggerEnter(Collider other)
    {
        m_playerColliding = true;
    }

    void OnTriggerStay(Collider other)
    {
        m_playerColliding = true;
    }

    public void ToggleSwitch()
    {
        m_on = !m_on;

        SystemAudio.Play(m_on ? SystemGame.GetSoundControlOn() : SystemGame.GetSoundControlOff());

        // For teleport types m_on is false before every toggle, so each press plays the on sound
        // and then resets to off.
        if (m_type == eType.Teleport1 || m_type == eType.Teleport2)
        {
            m_on = false;
        }

        m_states.SetState(m_on ? "On" : "Off");
    }
}
