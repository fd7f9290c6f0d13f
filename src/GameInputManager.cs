using UnityEngine;

/// <summary>One place that reads keyboard, mouse, gamepad and touch, for gameplay and menus.</summary>
public class GameInputManager : MonoBehaviour
{
    public static GameInputManager Instance { get; private set; }

    public bool AttackPressed { get; private set; }

    public float NavigateVertical { get; private set; }
    public bool GamepadSubmitPressed { get; private set; }
    public bool GamepadCancelPressed { get; private set; }
    public bool TabLeftPressed { get; private set; }
    public bool TabRightPressed { get; private set; }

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

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    public bool IsDigitKeyHeld(int digit) => false;
}
