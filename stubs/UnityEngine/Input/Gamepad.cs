// Stand-in for the Input System package's gamepad (UnityEngine.InputSystem.Gamepad, LowLevel.GamepadButton).
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.LowLevel;

namespace UnityEngine.InputSystem.LowLevel
{
    public enum GamepadButton
    {
        DpadUp = 0,
        DpadDown = 1,
        DpadLeft = 2,
        DpadRight = 3,
        North = 4,
        East = 5,
        South = 6,
        West = 7,
        LeftStick = 8,
        RightStick = 9,
        LeftShoulder = 10,
        RightShoulder = 11,
        Start = 12,
        Select = 13,
        LeftTrigger = 32,
        RightTrigger = 33,
        X = West,
        Y = North,
        A = South,
        B = East,
        Cross = South,
        Square = West,
        Triangle = North,
        Circle = East
    }
}

namespace UnityEngine.InputSystem
{
    // Gamepad.current is null until a gamepad is added (InputSystem.AddDevice<Gamepad>() or
    // Gamepad.Connect()). State set between frames is committed at the start of the next frame.
    public class Gamepad : InputDevice
    {
        private static Gamepad s_Current;

        public Gamepad() : base("Gamepad")
        {
            leftStick = Add(new StickControl("leftStick"));
            rightStick = Add(new StickControl("rightStick"));
            dpad = Add(new DpadControl("dpad"));
            buttonNorth = Add(new ButtonControl("buttonNorth"));
            buttonEast = Add(new ButtonControl("buttonEast"));
            buttonSouth = Add(new ButtonControl("buttonSouth"));
            buttonWest = Add(new ButtonControl("buttonWest"));
            leftStickButton = Add(new ButtonControl("leftStickPress"));
            rightStickButton = Add(new ButtonControl("rightStickPress"));
            leftShoulder = Add(new ButtonControl("leftShoulder"));
            rightShoulder = Add(new ButtonControl("rightShoulder"));
            leftTrigger = Add(new ButtonControl("leftTrigger"));
            rightTrigger = Add(new ButtonControl("rightTrigger"));
            startButton = Add(new ButtonControl("start"));
            selectButton = Add(new ButtonControl("select"));
        }

        public static Gamepad current
        {
            get
            {
                InputSystem.EnsureInitialized();
                return s_Current;
            }
        }

        public StickControl leftStick { get; }

        public StickControl rightStick { get; }

        public DpadControl dpad { get; }

        public ButtonControl buttonNorth { get; }

        public ButtonControl buttonEast { get; }

        public ButtonControl buttonSouth { get; }

        public ButtonControl buttonWest { get; }

        public ButtonControl leftStickButton { get; }

        public ButtonControl rightStickButton { get; }

        public ButtonControl leftShoulder { get; }

        public ButtonControl rightShoulder { get; }

        public ButtonControl leftTrigger { get; }

        public ButtonControl rightTrigger { get; }

        public ButtonControl startButton { get; }

        public ButtonControl selectButton { get; }

        public ButtonControl this[GamepadButton button]
        {
            get
            {
                switch (button)
                {
                    case GamepadButton.DpadUp: return dpad.up;
                    case GamepadButton.DpadDown: return dpad.down;
                    case GamepadButton.DpadLeft: return dpad.left;
                    case GamepadButton.DpadRight: return dpad.right;
                    case GamepadButton.North: return buttonNorth;
                    case GamepadButton.East: return buttonEast;
                    case GamepadButton.South: return buttonSouth;
                    case GamepadButton.West: return buttonWest;
                    case GamepadButton.LeftStick: return leftStickButton;
                    case GamepadButton.RightStick: return rightStickButton;
                    case GamepadButton.LeftShoulder: return leftShoulder;
                    case GamepadButton.RightShoulder: return rightShoulder;
                    case GamepadButton.Start: return startButton;
                    case GamepadButton.Select: return selectButton;
                    case GamepadButton.LeftTrigger: return leftTrigger;
                    case GamepadButton.RightTrigger: return rightTrigger;
                    default: throw new System.ArgumentOutOfRangeException(nameof(button));
                }
            }
        }

        // Adds a new gamepad, which becomes Gamepad.current.
        public static Gamepad Connect() => InputSystem.AddDevice<Gamepad>();

        /// <summary>
        /// SetLeftStick, SetButton, Press and Release exist only in this stub; Unity's Gamepad
        /// takes its state from device input events.
        /// </summary>
        public void SetLeftStick(Vector2 value) => leftStick.SetValue(value);

        public void SetButton(GamepadButton button, bool down) => this[button].SetPressed(down);

        public void Press(GamepadButton button) => SetButton(button, true);

        public void Release(GamepadButton button) => SetButton(button, false);

        public override void MakeCurrent()
        {
            s_Current = this;
        }

        internal override void OnRemoved()
        {
            if (s_Current == this) s_Current = null;
        }
    }
}
