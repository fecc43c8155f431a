// Replacement for InControl (input controls): own code, worked out from the game's calls. A
// control takes one value a frame; it is pressed while the value is not 0, and was pressed or
// released only in the frame that changed it.
using UnityEngine;

namespace InControl
{
    public enum InputControlType
    {
        LeftStickX,
        LeftStickY,
        RightStickX,
        RightStickY,
        DPadLeft,
        DPadRight,
        LeftTrigger,
        RightTrigger,
        LeftBumper,
        RightBumper,
        Action1,
        Action2,
    }

    public class OneAxisInputControl
    {
        private float m_value;
        private float m_lastValue;

        public float Value { get { return m_value; } }
        public bool IsPressed { get { return m_value != 0.0f; } }
        public bool WasPressed { get { return m_value != 0.0f && m_lastValue == 0.0f; } }
        public bool WasReleased { get { return m_value == 0.0f && m_lastValue != 0.0f; } }

        internal void Commit(float value)
        {
            m_lastValue = m_value;
            m_value = value;
        }
    }

    public class InputControl : OneAxisInputControl
    {
        public static implicit operator bool(InputControl control)
        {
            return control.IsPressed;
        }
    }

    public class TwoAxisInputControl
    {
        private OneAxisInputControl m_left = new OneAxisInputControl();
        private OneAxisInputControl m_right = new OneAxisInputControl();

        public float X { get; private set; }
        public float Y { get; private set; }
        public Vector2 Vector { get { return new Vector2(X, Y); } }
        public OneAxisInputControl Left { get { return m_left; } }
        public OneAxisInputControl Right { get { return m_right; } }

        internal void Commit(Vector2 value)
        {
            X = value.x;
            Y = value.y;
            m_left.Commit(Mathf.Max(0.0f, -value.x));
            m_right.Commit(Mathf.Max(0.0f, value.x));
        }
    }
}
