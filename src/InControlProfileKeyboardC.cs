using InControl;
using UnityEngine;

// This custom profile is enabled as a preset, which the user might select
// instead of auto-detecting.
public class InControlProfileKeyboardC : UnityInputDeviceProfile
{
    /// <summary>
    /// The profile name "Keyboard" is what MenuStateMachine compares ActiveDevice.Name against, so
    /// renaming it changes which keys the menus read.
    /// </summary>
    public InControlProfileKeyboardC()
    {
        // These are some common values. You can find an explanation for each in UnityInputDeviceProfile.cs.
        Name                = "Keyboard";
        Meta                = "A keyboard profile.";
        SupportedPlatforms  = new[] { "Windows", "Mac", "Linux" };
        Sensitivity         = 1.0f;
        // Zero lower and full upper dead zone let a key press report the full value at once.
        LowerDeadZone       = 0.0f;
        UpperDeadZone       = 1.0f;
		// These can be any Key codes. See: http://docs.unity3d.com/ScriptReference/KeyCode.html
		ButtonMappings      = new[] {
			new InputControlMapping {
                // U and J also drive Move Y below, so pressing either presses a button and moves
                // vertically in the same frame.
                Handle = "Action 1",
                Target = InputControlType.Action1,
                Source = KeyCodeButton( KeyCode.U )
			},
			new InputControlMapping {
				Handle = "Action 2",
				Target = InputControlType.Action2,
				Source = KeyCodeButton( KeyCode.J )
			}
		};
		// These can be any Key codes.
		AnalogMappings      = new[] {
			new InputControlMapping {
                // The first key gives the negative direction and the second the positive, so H
                // moves left and K moves right.
                Handle = "Move X",
                Target = InputControlType.LeftStickX,
                Source = KeyCodeAxis( KeyCode.H, KeyCode.K )
			},
			new InputControlMapping {
                Handle = "Move Y",
                Target = InputControlType.LeftStickY,
                Source = KeyCodeAxis( KeyCode.J, KeyCode.U ) // J U
			}
		};
    }
}
