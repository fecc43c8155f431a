// Replacement for InControl (devices and the input manager): own code, worked out from the game's
// calls. A device holds the values set on it (a gamepad driven by the start's input script) or
// reads them from a profile's key mappings; the manager updates every device once a frame.
using System.Collections.Generic;
using UnityEngine;

namespace InControl
{
    public class InputDevice
    {
        private float[] m_values = new float[(int)InputControlType.Action2 + 1];
        private InputControl[] m_controls = new InputControl[(int)InputControlType.Action2 + 1];
        private TwoAxisInputControl m_leftStick = new TwoAxisInputControl();
        private TwoAxisInputControl m_rightStick = new TwoAxisInputControl();
        private TwoAxisInputControl m_direction = new TwoAxisInputControl();

        public InputDevice(string name)
        {
            Name = name;
            for (int i = 0; i < m_controls.Length; ++i)
            {
                m_controls[i] = new InputControl();
            }
        }

        public string Name { get; protected set; }

        public InputControl Action1 { get { return m_controls[(int)InputControlType.Action1]; } }
        public InputControl Action2 { get { return m_controls[(int)InputControlType.Action2]; } }
        public InputControl LeftBumper { get { return m_controls[(int)InputControlType.LeftBumper]; } }
        public InputControl RightBumper { get { return m_controls[(int)InputControlType.RightBumper]; } }
        public InputControl LeftTrigger { get { return m_controls[(int)InputControlType.LeftTrigger]; } }
        public InputControl RightTrigger { get { return m_controls[(int)InputControlType.RightTrigger]; } }
        public InputControl DPadLeft { get { return m_controls[(int)InputControlType.DPadLeft]; } }
        public InputControl DPadRight { get { return m_controls[(int)InputControlType.DPadRight]; } }
        public TwoAxisInputControl LeftStick { get { return m_leftStick; } }
        public TwoAxisInputControl RightStick { get { return m_rightStick; } }

        /// <summary>
        /// The larger of the left stick and the d-pad.
        /// </summary>
        public TwoAxisInputControl Direction { get { return m_direction; } }

        /// <summary>
        /// Holds a control at a value until it is set again.
        /// </summary>
        public void SetValue(InputControlType control, float value)
        {
            m_values[(int)control] = value;
        }

        protected virtual void ReadValues(float[] values)
        {
        }

        /// <summary>
        /// Takes this frame's values; true when a control went down or a stick left the centre.
        /// </summary>
        internal bool Update()
        {
            ReadValues(m_values);
            bool used = false;
            for (int i = 0; i < m_controls.Length; ++i)
            {
                m_controls[i].Commit(m_values[i]);
                used |= m_controls[i].WasPressed;
            }
            Vector2 left = new Vector2(m_values[(int)InputControlType.LeftStickX], m_values[(int)InputControlType.LeftStickY]);
            Vector2 dpad = new Vector2(DPadRight.Value - DPadLeft.Value, 0.0f);
            m_leftStick.Commit(left);
            m_rightStick.Commit(new Vector2(m_values[(int)InputControlType.RightStickX], m_values[(int)InputControlType.RightStickY]));
            m_direction.Commit(left.sqrMagnitude >= dpad.sqrMagnitude ? left : dpad);
            return used;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// A device whose values come from a profile's button and analog mappings.
    /// </summary>
    public class UnityInputDevice : InputDevice
    {
        private UnityInputDeviceProfile m_profile;

        public UnityInputDevice(UnityInputDeviceProfile profile) : base(profile.Name)
        {
            m_profile = profile;
        }

        protected override void ReadValues(float[] values)
        {
            foreach (InputControlMapping mapping in m_profile.ButtonMappings)
            {
                values[(int)mapping.Target] = mapping.Source.GetValue();
            }
            foreach (InputControlMapping mapping in m_profile.AnalogMappings)
            {
                values[(int)mapping.Target] = mapping.Source.GetValue();
            }
        }
    }

    public static class InputManager
    {
        private static List<InputDevice> s_devices = new List<InputDevice>();
        private static InputDevice s_activeDevice;

        public static List<InputDevice> Devices
        {
            get { return s_devices; }
        }

        /// <summary>
        /// The device used last, else the first one attached.
        /// </summary>
        public static InputDevice ActiveDevice
        {
            get { return s_activeDevice ?? s_devices[0]; }
        }

        public static void AttachDevice(InputDevice device)
        {
            s_devices.Add(device);
        }

        public static void Reset()
        {
            s_devices.Clear();
            s_activeDevice = null;
        }

        public static void Update()
        {
            foreach (InputDevice device in s_devices)
            {
                if (device.Update())
                {
                    s_activeDevice = device;
                }
            }
        }
    }
}
