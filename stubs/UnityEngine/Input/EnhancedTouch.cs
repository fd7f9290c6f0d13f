// Stand-in for the Input System package's EnhancedTouch API (Touch, Finger, EnhancedTouchSupport).
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem.EnhancedTouch
{
    // Enable/Disable are counted, as in Unity: touch support stays on until every Enable is undone.
    public static class EnhancedTouchSupport
    {
        private static int s_Count;

        public static bool enabled => s_Count > 0;

        public static void Enable()
        {
            InputSystem.EnsureInitialized();
            s_Count++;
        }

        public static void Disable()
        {
            if (s_Count > 0) s_Count--;
        }

        internal static void ResetState()
        {
            s_Count = 0;
        }
    }

    public class Finger
    {
        internal Finger(Touchscreen screen, int index)
        {
            this.screen = screen;
            this.index = index;
        }

        public Touchscreen screen { get; }

        public int index { get; }

        public Touch currentTouch { get; internal set; }
    }

    // A touch as seen in this frame. activeTouches throws unless EnhancedTouchSupport is enabled,
    // as in Unity.
    public struct Touch
    {
        private static Touch[] s_Active = new Touch[0];
        private static Finger[] s_ActiveFingers = new Finger[0];
        private static Touchscreen s_FingerScreen;
        private static Finger[] s_Fingers = new Finger[0];

        private readonly Touchscreen.TouchRecord m_Record;

        internal Touch(Touchscreen.TouchRecord record, Touchscreen screen, Finger finger)
        {
            m_Record = record;
            this.screen = screen;
            this.finger = finger;
        }

        public static ReadOnlyArray<Touch> activeTouches
        {
            get
            {
                CheckEnabled();
                return new ReadOnlyArray<Touch>(s_Active);
            }
        }

        public Touchscreen screen { get; }

        public Finger finger { get; }

        public int touchId => m_Record?.touchId ?? 0;

        public TouchPhase phase => m_Record?.phase ?? TouchPhase.None;

        public bool ended => phase == TouchPhase.Ended || phase == TouchPhase.Canceled;

        public bool inProgress => phase == TouchPhase.Began || phase == TouchPhase.Moved || phase == TouchPhase.Stationary;

        public Vector2 screenPosition => m_Record?.position ?? Vector2.zero;

        private static void CheckEnabled()
        {
            if (!EnhancedTouchSupport.enabled)
            {
                throw new InvalidOperationException("EnhancedTouch API is not enabled; call EnhancedTouchSupport.Enable()");
            }
        }

        // Takes this frame's snapshot of the current touchscreen's touches.
        internal static void Refresh()
        {
            Touchscreen ts = Touchscreen.current;
            if (ts == null)
            {
                s_Active = new Touch[0];
                s_ActiveFingers = new Finger[0];
                return;
            }
            if (s_FingerScreen != ts)
            {
                s_FingerScreen = ts;
                s_Fingers = new Finger[Touchscreen.MaxTouches];
                for (int i = 0; i < s_Fingers.Length; i++) s_Fingers[i] = new Finger(ts, i);
            }
            foreach (Finger f in s_Fingers) f.currentTouch = default;
            var touches = new List<Touch>();
            var fingers = new List<Finger>();
            foreach (Touchscreen.TouchRecord r in ts.Active)
            {
                Finger f = s_Fingers[r.fingerIndex];
                var t = new Touch(r.Clone(), ts, f);
                touches.Add(t);
                if (t.inProgress)
                {
                    f.currentTouch = t;
                    fingers.Add(f);
                }
            }
            s_Active = touches.ToArray();
            s_ActiveFingers = fingers.ToArray();
        }
    }
}
