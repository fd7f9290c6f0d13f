// Stand-in for the Input System package's pointers (UnityEngine.InputSystem.Pointer and Mouse).
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem.LowLevel
{
}

namespace UnityEngine.InputSystem
{
    public abstract class Pointer : InputDevice
    {
        internal Pointer(string name) : base(name)
        {
        }

        public Vector2Control position { get; internal set; }

        public Vector2Control delta { get; internal set; }

        public ButtonControl press { get; internal set; }
    }

    // Mouse.current exists by default. Position, buttons and scroll set between frames are committed
    // at the start of the next frame; delta is the position change over that frame, and scroll lasts
    // for one frame.
    public class Mouse : Pointer
    {
        private static Mouse s_Current;

        public Mouse() : base("Mouse")
        {
            position = Add(new Vector2Control("position"));
            delta = new Vector2Control("delta");
            scroll = new Vector2Control("scroll");
            leftButton = Add(new ButtonControl("leftButton"));
            rightButton = Add(new ButtonControl("rightButton"));
            middleButton = Add(new ButtonControl("middleButton"));
            forwardButton = Add(new ButtonControl("forwardButton"));
            backButton = Add(new ButtonControl("backButton"));
            press = leftButton;
        }

        public static Mouse current
        {
            get
            {
                InputSystem.EnsureInitialized();
                return s_Current;
            }
        }

        public Vector2Control scroll { get; }

        public ButtonControl leftButton { get; }

        public ButtonControl rightButton { get; }

        public ButtonControl middleButton { get; }

        public ButtonControl forwardButton { get; }

        public ButtonControl backButton { get; }

        /// <summary>
        /// Only Mouse.current is set here; in the Input System, Mouse.MakeCurrent also makes this
        /// mouse Pointer.current.
        /// </summary>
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
            Vector2 before = position.ReadValue();
            base.Commit();
            Vector2 after = position.ReadValue();
            delta.Force(new Vector2(after.x - before.x, after.y - before.y));
            scroll.Commit();
            scroll.SetPending(Vector2.zero);
        }
    }
}
