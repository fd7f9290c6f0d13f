// Stand-in for the Input System package's keyboard (UnityEngine.InputSystem.Keyboard and Key).
using System;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None,
        Space,
        Enter,
        Tab,
        Backquote,
        Quote,
        Semicolon,
        Comma,
        Period,
        Slash,
        Backslash,
        LeftBracket,
        RightBracket,
        Minus,
        Equals,
        A,
        B,
        C,
        D,
        E,
        F,
        G,
        H,
        I,
        J,
        K,
        L,
        M,
        N,
        O,
        P,
        Q,
        R,
        S,
        T,
        U,
        V,
        W,
        X,
        Y,
        Z,
        Digit1,
        Digit2,
        Digit3,
        Digit4,
        Digit5,
        Digit6,
        Digit7,
        Digit8,
        Digit9,
        Digit0,
        LeftShift,
        RightShift,
        LeftAlt,
        RightAlt,
        LeftCtrl,
        RightCtrl,
        LeftMeta,
        RightMeta,
        ContextMenu,
        Escape,
        LeftArrow,
        RightArrow,
        UpArrow,
        DownArrow,
        Backspace,
        PageDown,
        PageUp,
        Home,
        End,
        Insert,
        Delete,
        CapsLock,
        NumLock,
        PrintScreen,
        ScrollLock,
        Pause,
        NumpadEnter,
        NumpadDivide,
        NumpadMultiply,
        NumpadPlus,
        NumpadMinus,
        NumpadPeriod,
        NumpadEquals,
        Numpad0,
        Numpad1,
        Numpad2,
        Numpad3,
        Numpad4,
        Numpad5,
        Numpad6,
        Numpad7,
        Numpad8,
        Numpad9,
        F1,
        F2,
        F3,
        F4,
        F5,
        F6,
        F7,
        F8,
        F9,
        F10,
        F11,
        F12,
        OEM1,
        OEM2,
        OEM3,
        OEM4,
        OEM5
    }

    // Keyboard.current exists by default. Press/Release/SetKey take effect at the next frame.
    public class Keyboard : InputDevice
    {
        internal const int KeyCount = (int)Key.OEM5 + 1;
        private static Keyboard s_Current;
        private readonly KeyControl[] m_Keys = new KeyControl[KeyCount];

        public Keyboard() : base("Keyboard")
        {
            for (int i = 1; i < KeyCount; i++) m_Keys[i] = Add(new KeyControl((Key)i));
            anyKey = new ButtonControl("anyKey");
            shiftKey = new ButtonControl("shift");
            ctrlKey = new ButtonControl("ctrl");
            altKey = new ButtonControl("alt");
        }

        public static Keyboard current
        {
            get
            {
                InputSystem.EnsureInitialized();
                return s_Current;
            }
        }

        public KeyControl this[Key key]
        {
            get
            {
                int i = (int)key;
                if (i <= 0 || i >= KeyCount) throw new ArgumentOutOfRangeException(nameof(key));
                return m_Keys[i];
            }
        }

        public ButtonControl anyKey { get; }

        public ButtonControl shiftKey { get; }

        public ButtonControl ctrlKey { get; }

        public ButtonControl altKey { get; }

        public KeyControl spaceKey => this[Key.Space];
        public KeyControl enterKey => this[Key.Enter];
        public KeyControl aKey => this[Key.A];
        public KeyControl dKey => this[Key.D];
        public KeyControl sKey => this[Key.S];
        public KeyControl wKey => this[Key.W];
        public KeyControl leftShiftKey => this[Key.LeftShift];
        public KeyControl rightShiftKey => this[Key.RightShift];
        public KeyControl leftAltKey => this[Key.LeftAlt];
        public KeyControl rightAltKey => this[Key.RightAlt];
        public KeyControl leftCtrlKey => this[Key.LeftCtrl];
        public KeyControl rightCtrlKey => this[Key.RightCtrl];
        public KeyControl escapeKey => this[Key.Escape];
        public KeyControl leftArrowKey => this[Key.LeftArrow];
        public KeyControl rightArrowKey => this[Key.RightArrow];
        public KeyControl upArrowKey => this[Key.UpArrow];
        public KeyControl downArrowKey => this[Key.DownArrow];
        public KeyControl numpadEnterKey => this[Key.NumpadEnter];

        /// <summary>
        /// Press, Release and SetKey have no counterpart on the Input System's Keyboard, whose keys
        /// change only through queued state events; here each one writes directly into the key's
        /// control.
        /// </summary>
        public void Press(Key key) => SetKey(key, true);

        public void Release(Key key) => SetKey(key, false);

        public void SetKey(Key key, bool down) => this[key].SetPressed(down);

        public override void MakeCurrent()
        {
            s_Current = this;
        }

        internal override void OnRemoved()
        {
            if (s_Current == this) s_Current = null;
        }

        internal override void Commit()
        {
            base.Commit();
            // anyKey and the shift, ctrl and alt buttons report a press or release this frame
            // whenever any one of their keys does, so pressing right Shift while left Shift is
            // held counts as a new shift press; in the package these read one combined value,
            // reporting a press only when it goes from up to down.
            bool any = false, anyDown = false, anyUp = false;
            for (int i = 1; i < KeyCount; i++)
            {
                KeyControl k = m_Keys[i];
                any |= k.isPressed;
                anyDown |= k.wasPressedThisFrame;
                anyUp |= k.wasReleasedThisFrame;
            }
            anyKey.CommitDerived(any, anyDown, anyUp);
            CommitPair(shiftKey, leftShiftKey, rightShiftKey);
            CommitPair(ctrlKey, leftCtrlKey, rightCtrlKey);
            CommitPair(altKey, leftAltKey, rightAltKey);
        }

        private static void CommitPair(ButtonControl both, KeyControl a, KeyControl b)
        {
            both.CommitDerived(a.isPressed || b.isPressed, a.wasPressedThisFrame || b.wasPressedThisFrame,
                a.wasReleasedThisFrame || b.wasReleasedThisFrame);
        }
    }
}
