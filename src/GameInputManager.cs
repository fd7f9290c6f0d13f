using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// One place that reads keyboard, mouse and gamepad, once per frame, for gameplay and menus.
/// "Pressed" flags hold only in the frame the control went down; "Held" flags while it is down.
/// </summary>
// Ahead of the scripts that read it, so each frame's flags are seen in the frame they were read.
[DefaultExecutionOrder(-900)]
public class GameInputManager : MonoBehaviour
{
    public static GameInputManager Instance { get; private set; }

    /// <summary>Space or gamepad X: the deliberate attack.</summary>
    public bool AttackPressed { get; private set; }
    /// <summary>Escape or gamepad Start.</summary>
    public bool PausePressed { get; private set; }

    /// <summary>Ground-plane move from WASD, the arrows or the left stick: x right, y forward, length at most 1.</summary>
    public Vector2 MoveInput { get; private set; }

    /// <summary>Menu up (+1) or down (-1) from W/S, the arrows, the left stick or the d-pad.</summary>
    public float NavigateVertical { get; private set; }
    public bool GamepadSubmitPressed { get; private set; }
    public bool GamepadCancelPressed { get; private set; }
    public bool TabLeftPressed { get; private set; }
    public bool TabRightPressed { get; private set; }

    /// <summary>Keyboard submit: Enter or Space.</summary>
    public bool SubmitHeld { get; private set; }
    public bool GamepadLBHeld { get; private set; }
    public bool GamepadRBHeld { get; private set; }
    public bool GamepadXHeld { get; private set; }
    public bool GamepadAHeld { get; private set; }
    public bool GamepadBHeld { get; private set; }
    public bool MouseHeld { get; private set; }
    public bool ShiftHeld { get; private set; }
    public bool SKeyHeld { get; private set; }

    public Vector2 GamepadRightStick { get; private set; }
    public Vector2 MousePosition { get; private set; }

    private static readonly Key[] digitKeys =
    {
        Key.Digit0, Key.Digit1, Key.Digit2, Key.Digit3, Key.Digit4,
        Key.Digit5, Key.Digit6, Key.Digit7, Key.Digit8, Key.Digit9
    };

    private readonly bool[] digitHeld = new bool[10];

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    private void Update()
    {
        Keyboard kb = Keyboard.current;
        Mouse mouse = Mouse.current;
        Gamepad pad = Gamepad.current;

        Vector2 keyMove = Vector2.zero;
        bool submitHeld = false;
        if (kb != null)
        {
            float right = kb.dKey.isPressed || kb.rightArrowKey.isPressed ? 1f : 0f;
            float left = kb.aKey.isPressed || kb.leftArrowKey.isPressed ? 1f : 0f;
            float up = kb.wKey.isPressed || kb.upArrowKey.isPressed ? 1f : 0f;
            float down = kb.sKey.isPressed || kb.downArrowKey.isPressed ? 1f : 0f;
            keyMove = Vector2.ClampMagnitude(new Vector2(right - left, up - down), 1f);
            submitHeld = kb.enterKey.isPressed || kb.numpadEnterKey.isPressed || kb.spaceKey.isPressed;
        }
        for (int i = 0; i < digitKeys.Length; i++) digitHeld[i] = kb != null && kb[digitKeys[i]].isPressed;

        Vector2 stick = pad != null ? pad.leftStick.ReadValue() : Vector2.zero;
        float dpadY = pad != null ? pad.dpad.ReadValue().y : 0f;

        // The stronger of keyboard and stick wins, so a resting stick never dampens the keys.
        MoveInput = stick.sqrMagnitude > keyMove.sqrMagnitude ? Vector2.ClampMagnitude(stick, 1f) : keyMove;
        NavigateVertical = Mathf.Clamp(keyMove.y + stick.y + dpadY, -1f, 1f);

        AttackPressed = (kb != null && kb.spaceKey.wasPressedThisFrame)
            || (pad != null && pad.buttonWest.wasPressedThisFrame);
        PausePressed = (kb != null && kb.escapeKey.wasPressedThisFrame)
            || (pad != null && pad.startButton.wasPressedThisFrame);

        SubmitHeld = submitHeld;
        ShiftHeld = kb != null && kb.shiftKey.isPressed;
        SKeyHeld = kb != null && kb.sKey.isPressed;

        GamepadSubmitPressed = pad != null && pad.buttonSouth.wasPressedThisFrame;
        GamepadCancelPressed = pad != null && pad.buttonEast.wasPressedThisFrame;
        TabLeftPressed = pad != null && pad.leftShoulder.wasPressedThisFrame;
        TabRightPressed = pad != null && pad.rightShoulder.wasPressedThisFrame;
        GamepadLBHeld = pad != null && pad.leftShoulder.isPressed;
        GamepadRBHeld = pad != null && pad.rightShoulder.isPressed;
        GamepadXHeld = pad != null && pad.buttonWest.isPressed;
        GamepadAHeld = pad != null && pad.buttonSouth.isPressed;
        GamepadBHeld = pad != null && pad.buttonEast.isPressed;
        GamepadRightStick = pad != null ? pad.rightStick.ReadValue() : Vector2.zero;

        MouseHeld = mouse != null && mouse.leftButton.isPressed;
        MousePosition = mouse != null ? mouse.position.ReadValue() : Vector2.zero;
    }

    /// <summary>Whether the top-row key of the digit 0-9 is down.</summary>
    public bool IsDigitKeyHeld(int digit) => digitHeld[digit];
}
