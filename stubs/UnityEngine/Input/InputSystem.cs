// Stand-in for the Input System package's core (InputSystem, InputDevice, InputControl, TouchPhase, ReadOnlyArray).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public enum TouchPhase { None, Began, Moved, Ended, Canceled, Stationary }

    public abstract class InputControl
    {
        internal InputControl(string name)
        {
            this.name = name;
        }

        public string name { get; }

        public InputDevice device { get; internal set; }

        internal virtual void Commit()
        {
        }

        /// <summary>
        /// This stub gives the device name and control name joined by a slash, for example
        /// "Keyboard/space", whereas the Input System's InputControl.ToString gives the layout and
        /// the full path, as in "Key:/Keyboard/space".
        /// </summary>
        public override string ToString() => device != null && device != this ? device.name + "/" + name : name;
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        internal InputControl(string name) : base(name)
        {
        }

        public abstract TValue ReadValue();
    }

    public abstract class InputDevice : InputControl
    {
        private readonly List<InputControl> m_Controls = new List<InputControl>();

        internal InputDevice(string name) : base(name)
        {
            device = this;
        }

        public bool added { get; internal set; }

        public int deviceId { get; internal set; }

        public virtual void MakeCurrent()
        {
        }

        internal virtual void OnRemoved()
        {
        }

        internal T Add<T>(T control) where T : InputControl
        {
            control.device = this;
            m_Controls.Add(control);
            return control;
        }

        internal override void Commit()
        {
            foreach (InputControl c in m_Controls) c.Commit();
        }
    }

    // Device state that the start or a test sets is committed at the start of the next frame,
    // as the real Input System updates before the frame's scripts run.
    public static class InputSystem
    {
        // Guards pending state, which the start may set from another thread.
        internal static readonly object Sync = new object();
        private static readonly List<InputDevice> s_Devices = new List<InputDevice>();
        private static int s_NextDeviceId = 1;

        static InputSystem()
        {
            EngineLoop.FrameStarting += Update;
            EngineLoop.WorldReset += ResetDevices;
            ResetDevices();
        }

        internal static void EnsureInitialized()
        {
        }

        /// <summary>
        /// The name argument is ignored here, so the device keeps the name its constructor gives;
        /// in the Input System a non-null name is assigned to the added device.
        /// </summary>
        public static TDevice AddDevice<TDevice>(string name = null) where TDevice : InputDevice, new()
        {
            var d = new TDevice();
            AddDevice(d);
            return d;
        }

        public static void AddDevice(InputDevice device)
        {
            if (device == null) throw new ArgumentNullException(nameof(device));
            lock (Sync)
            {
                if (device.added) return;
                device.added = true;
                device.deviceId = s_NextDeviceId++;
                s_Devices.Add(device);
            }
            device.MakeCurrent();
        }

        public static void RemoveDevice(InputDevice device)
        {
            if (device == null) return;
            lock (Sync)
            {
                if (!s_Devices.Remove(device)) return;
                device.added = false;
            }
            device.OnRemoved();
        }

        // Commits the state set since the last frame (called at the start of each frame).
        private static void Update()
        {
            lock (Sync)
            {
                foreach (InputDevice d in s_Devices) d.Commit();
                EnhancedTouch.Touch.Refresh();
            }
        }

        // Back to a desktop: a keyboard and a mouse, nothing pressed, no gamepad, no touchscreen.
        private static void ResetDevices()
        {
            lock (Sync)
            {
                foreach (InputDevice d in s_Devices.ToArray()) RemoveDevice(d);
                EnhancedTouch.EnhancedTouchSupport.ResetState();
                AddDevice(new Keyboard());
                AddDevice(new Mouse());
                EnhancedTouch.Touch.Refresh();
            }
        }

        // Screen positions of the pointer with this id: a negative id means the mouse and every touch.
        internal static List<Vector2> PointerPositions(int pointerId)
        {
            var result = new List<Vector2>();
            if (pointerId < 0 && Mouse.current != null) result.Add(Mouse.current.position.ReadValue());
            if (Touchscreen.current != null)
            {
                foreach (Touchscreen.TouchRecord r in Touchscreen.current.Active)
                {
                    if (pointerId < 0 || r.touchId == pointerId) result.Add(r.position);
                }
            }
            return result;
        }
    }
}

namespace UnityEngine.InputSystem.Utilities
{
    public struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        private readonly TValue[] m_Array;

        public ReadOnlyArray(TValue[] array)
        {
            m_Array = array;
        }

        public int Count => m_Array?.Length ?? 0;

        public TValue this[int index]
        {
            get
            {
                if (index < 0 || index >= Count) throw new ArgumentOutOfRangeException(nameof(index));
                return m_Array[index];
            }
        }

        public IEnumerator<TValue> GetEnumerator()
        {
            for (int i = 0; i < Count; i++) yield return m_Array[i];
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
