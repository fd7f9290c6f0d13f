// Stand-in for the Input System package's controls (UnityEngine.InputSystem.Controls).
// Each control holds the value set since the last frame (pending) and the value of this frame.
using System;

namespace UnityEngine.InputSystem.Controls
{
    public class AxisControl : InputControl<float>
    {
        internal float pending;
        internal float current;

        internal AxisControl(string name) : base(name)
        {
        }

        public override float ReadValue() => current;

        // Test/start setter: the value takes effect at the start of the next frame.
        public void SetValue(float value)
        {
            lock (InputSystem.Sync) SetPending(value);
        }

        internal virtual void SetPending(float value)
        {
            pending = value;
        }

        internal override void Commit()
        {
            current = pending;
        }

        // Sets this frame's value directly (controls derived from others).
        internal void Force(float value)
        {
            pending = value;
            current = value;
        }
    }

    // isPressed while the value is at or above the press point (0.5 by default, as in Unity);
    // wasPressedThisFrame/wasReleasedThisFrame hold during the frame in which the change was
    // committed, including a press and release that both happened between two frames.
    public class ButtonControl : AxisControl
    {
        public float pressPoint = -1f;
        private bool m_DownEdge;
        private bool m_UpEdge;

        internal ButtonControl(string name) : base(name)
        {
        }

        public float pressPointOrDefault => pressPoint > 0f ? pressPoint : 0.5f;

        public bool isPressed => IsValueConsideredPressed(current);

        public bool wasPressedThisFrame { get; private set; }

        public bool wasReleasedThisFrame { get; private set; }

        public bool IsValueConsideredPressed(float value) => value >= pressPointOrDefault;

        public void SetPressed(bool pressed)
        {
            SetValue(pressed ? 1f : 0f);
        }

        internal override void SetPending(float value)
        {
            bool was = IsValueConsideredPressed(pending);
            bool now = IsValueConsideredPressed(value);
            if (now && !was) m_DownEdge = true;
            if (was && !now) m_UpEdge = true;
            pending = value;
        }

        internal override void Commit()
        {
            base.Commit();
            wasPressedThisFrame = m_DownEdge;
            wasReleasedThisFrame = m_UpEdge;
            m_DownEdge = m_UpEdge = false;
        }

        // Commits a button whose state follows other controls: now is its state this frame,
        // pressedBetween/releasedBetween whether a press/release happened since the last frame.
        internal void CommitDerived(bool now, bool pressedBetween, bool releasedBetween)
        {
            bool prev = isPressed;
            Force(now ? 1f : 0f);
            wasPressedThisFrame = !prev && (now || pressedBetween);
            wasReleasedThisFrame = (prev && !now) || (!prev && !now && pressedBetween && releasedBetween);
            m_DownEdge = m_UpEdge = false;
        }
    }

    public class KeyControl : ButtonControl
    {
        internal KeyControl(Key key) : base(key.ToString())
        {
            keyCode = key;
        }

        public Key keyCode { get; }
    }

    public class IntegerControl : InputControl<int>
    {
        internal int current;

        internal IntegerControl(string name) : base(name)
        {
        }

        public override int ReadValue() => current;
    }

    public class TouchPhaseControl : InputControl<TouchPhase>
    {
        internal TouchPhase current;

        internal TouchPhaseControl(string name) : base(name)
        {
        }

        public override TouchPhase ReadValue() => current;
    }

    public class Vector2Control : InputControl<Vector2>
    {
        internal Vector2Control(string name) : base(name)
        {
            x = new AxisControl("x");
            y = new AxisControl("y");
        }

        public AxisControl x { get; }

        public AxisControl y { get; }

        public override Vector2 ReadValue() => new Vector2(x.current, y.current);

        // Test/start setter: the value takes effect at the start of the next frame.
        public void SetValue(Vector2 value)
        {
            lock (InputSystem.Sync) SetPending(value);
        }

        internal virtual void SetPending(Vector2 value)
        {
            x.SetPending(value.x);
            y.SetPending(value.y);
        }

        internal override void Commit()
        {
            x.Commit();
            y.Commit();
        }

        internal void Force(Vector2 value)
        {
            x.Force(value.x);
            y.Force(value.y);
        }
    }

    // A thumbstick: ReadValue applies the default radial deadzone of the Input System (0.125 to 0.925).
    public class StickControl : Vector2Control
    {
        private const float DeadzoneMin = 0.125f;
        private const float DeadzoneMax = 0.925f;
        private Vector2 m_Raw;
        private Vector2 m_PendingRaw;

        internal StickControl(string name) : base(name)
        {
        }

        public override Vector2 ReadValue() => Process(m_Raw);

        internal override void SetPending(Vector2 value)
        {
            m_PendingRaw = value;
        }

        internal override void Commit()
        {
            m_Raw = m_PendingRaw;
        }

        private static Vector2 Process(Vector2 v)
        {
            float m = (float)Math.Sqrt(v.x * v.x + v.y * v.y);
            if (m < DeadzoneMin) return Vector2.zero;
            float scaled = Math.Min((m - DeadzoneMin) / (DeadzoneMax - DeadzoneMin), 1f);
            return new Vector2(v.x / m * scaled, v.y / m * scaled);
        }
    }

    // A d-pad: four buttons; ReadValue is their direction, normalized on diagonals as in Unity.
    public class DpadControl : Vector2Control
    {
        internal DpadControl(string name) : base(name)
        {
            up = new ButtonControl("up");
            down = new ButtonControl("down");
            left = new ButtonControl("left");
            right = new ButtonControl("right");
        }

        public ButtonControl up { get; }

        public ButtonControl down { get; }

        public ButtonControl left { get; }

        public ButtonControl right { get; }

        internal override void Commit()
        {
            up.Commit();
            down.Commit();
            left.Commit();
            right.Commit();
            float h = (right.isPressed ? 1f : 0f) - (left.isPressed ? 1f : 0f);
            float v = (up.isPressed ? 1f : 0f) - (down.isPressed ? 1f : 0f);
            if (h != 0f && v != 0f)
            {
                h *= 0.70710677f;
                v *= 0.70710677f;
            }
            x.Force(h);
            y.Force(v);
        }
    }

    // One finger slot of a touchscreen.
    public class TouchControl : InputControl
    {
        internal TouchControl(string name) : base(name)
        {
            press = new ButtonControl("press");
            position = new Vector2Control("position");
            delta = new Vector2Control("delta");
            startPosition = new Vector2Control("startPosition");
            touchId = new IntegerControl("touchId");
            phase = new TouchPhaseControl("phase");
        }

        public ButtonControl press { get; }

        public Vector2Control position { get; }

        public Vector2Control delta { get; }

        public Vector2Control startPosition { get; }

        public IntegerControl touchId { get; }

        public TouchPhaseControl phase { get; }

        internal void Set(Touchscreen.TouchRecord r)
        {
            if (r == null)
            {
                press.CommitDerived(false, false, false);
                delta.Force(Vector2.zero);
                touchId.current = 0;
                phase.current = TouchPhase.None;
                return;
            }
            bool began = r.phase == TouchPhase.Began;
            bool ended = r.phase == TouchPhase.Ended || r.phase == TouchPhase.Canceled;
            press.CommitDerived(!ended, began, ended);
            position.Force(r.position);
            delta.Force(r.delta);
            startPosition.Force(r.startPosition);
            touchId.current = r.touchId;
            phase.current = r.phase;
        }
    }
}
