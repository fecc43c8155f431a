// Replacement for InControl (device profiles): own code, worked out from the game's keyboard
// profile. A mapping sends a source, a key or a pair of keys read through Input, to a control.
using UnityEngine;

namespace InControl
{
    public abstract class InputControlSource
    {
        public abstract float GetValue();
    }

    public class KeyCodeButtonSource : InputControlSource
    {
        private KeyCode m_key;

        public KeyCodeButtonSource(KeyCode key)
        {
            m_key = key;
        }

        public override float GetValue()
        {
            return Input.GetKey(m_key) ? 1.0f : 0.0f;
        }
    }

    /// <summary>
    /// The first key gives -1, the second +1, both 0.
    /// </summary>
    public class KeyCodeAxisSource : InputControlSource
    {
        private KeyCode m_negative;
        private KeyCode m_positive;

        public KeyCodeAxisSource(KeyCode negative, KeyCode positive)
        {
            m_negative = negative;
            m_positive = positive;
        }

        public override float GetValue()
        {
            return (Input.GetKey(m_positive) ? 1.0f : 0.0f) - (Input.GetKey(m_negative) ? 1.0f : 0.0f);
        }
    }

    public class InputControlMapping
    {
        public string Handle { get; set; }
        public InputControlType Target;
        public InputControlSource Source;
    }

    public class UnityInputDeviceProfile
    {
        protected string[] SupportedPlatforms;

        public string Name { get; protected set; }
        public string Meta { get; protected set; }
        public float Sensitivity { get; protected set; }
        public float LowerDeadZone { get; protected set; }
        public float UpperDeadZone { get; protected set; }
        public InputControlMapping[] ButtonMappings { get; protected set; }
        public InputControlMapping[] AnalogMappings { get; protected set; }

        protected static InputControlSource KeyCodeButton(KeyCode key)
        {
            return new KeyCodeButtonSource(key);
        }

        protected static InputControlSource KeyCodeAxis(KeyCode negative, KeyCode positive)
        {
            return new KeyCodeAxisSource(negative, positive);
        }
    }
}
