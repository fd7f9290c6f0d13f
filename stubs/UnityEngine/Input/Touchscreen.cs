// Stand-in for the Input System package's touchscreen (UnityEngine.InputSystem.Touchscreen).
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    // Touchscreen.current is null until one is added (InputSystem.AddDevice<Touchscreen>() or
    // Touchscreen.Connect()). BeginTouch/MoveTouch/EndTouch take effect at the start of the next
    // frame: a touch is Began in its first frame, then Moved or Stationary, then Ended for one frame
    // (a touch begun and ended between two frames is Began, then Ended the frame after).
    public class Touchscreen : Pointer
    {
        public const int MaxTouches = 10;

        internal sealed class TouchRecord
        {
            public int touchId;
            public int fingerIndex;
            public TouchPhase phase;
            public Vector2 position;
            public Vector2 startPosition;
            public Vector2 delta;
            public double startTime;
            public double time;
            public bool endNextFrame;

            public TouchRecord Clone() => (TouchRecord)MemberwiseClone();
        }

        private sealed class PendingTouch
        {
            public bool down;
            public bool began;
            public Vector2 position;
        }

        private static Touchscreen s_Current;
        private readonly TouchControl[] m_Touches = new TouchControl[MaxTouches];
        private readonly Dictionary<int, PendingTouch> m_Pending = new Dictionary<int, PendingTouch>();
        private readonly List<int> m_PendingOrder = new List<int>();
        private readonly List<TouchRecord> m_Active = new List<TouchRecord>();

        public Touchscreen() : base("Touchscreen")
        {
            primaryTouch = new TouchControl("primaryTouch");
            for (int i = 0; i < MaxTouches; i++) m_Touches[i] = new TouchControl("touch" + i);
            position = primaryTouch.position;
            delta = primaryTouch.delta;
            press = primaryTouch.press;
        }

        public static Touchscreen current
        {
            get
            {
                InputSystem.EnsureInitialized();
                return s_Current;
            }
        }

        public TouchControl primaryTouch { get; }

        // This frame's touches, in the order they began.
        internal List<TouchRecord> Active => m_Active;

        public static Touchscreen Connect() => InputSystem.AddDevice<Touchscreen>();

        /// <summary>
        /// BeginTouch, MoveTouch and EndTouch exist only in this stub; the Input System's
        /// Touchscreen gets its touches from queued state events.
        /// </summary>
        public void BeginTouch(int touchId, Vector2 screenPosition)
        {
            lock (InputSystem.Sync)
            {
                PendingTouch p = Get(touchId);
                if (!p.down) p.began = true;
                p.down = true;
                p.position = screenPosition;
            }
        }

        public void MoveTouch(int touchId, Vector2 screenPosition)
        {
            lock (InputSystem.Sync)
            {
                if (m_Pending.TryGetValue(touchId, out PendingTouch p) && p.down) p.position = screenPosition;
            }
        }

        public void EndTouch(int touchId)
        {
            lock (InputSystem.Sync)
            {
                if (!m_Pending.TryGetValue(touchId, out PendingTouch p) || !p.down) return;
                p.down = false;
            }
        }

        public override void MakeCurrent()
        {
            s_Current = this;
        }

        internal override void OnRemoved()
        {
            if (s_Current == this) s_Current = null;
        }

        private PendingTouch Get(int touchId)
        {
            if (!m_Pending.TryGetValue(touchId, out PendingTouch p))
            {
                p = new PendingTouch();
                m_Pending[touchId] = p;
                m_PendingOrder.Add(touchId);
            }
            return p;
        }

        internal override void Commit()
        {
            double now = Time.realtimeSinceStartup;
            // Nothing in this stub sets Canceled, which the package's Touchscreen can report when
            // the platform cancels a touch, so every touch here finishes as Ended.
            m_Active.RemoveAll(r => r.phase == TouchPhase.Ended || r.phase == TouchPhase.Canceled);
            var handled = new HashSet<TouchRecord>();
            foreach (TouchRecord r in m_Active)
            {
                r.delta = Vector2.zero;
                if (r.endNextFrame)
                {
                    r.endNextFrame = false;
                    r.phase = TouchPhase.Ended;
                    r.time = now;
                    handled.Add(r);
                }
            }
            foreach (int id in m_PendingOrder.ToArray())
            {
                PendingTouch p = m_Pending[id];
                TouchRecord r = m_Active.Find(a => a.touchId == id && !handled.Contains(a));
                if (r != null)
                {
                    Vector2 d = new Vector2(p.position.x - r.position.x, p.position.y - r.position.y);
                    r.delta = d;
                    r.position = p.position;
                    r.time = now;
                    if (!p.down) r.phase = TouchPhase.Ended;
                    else r.phase = d.x != 0f || d.y != 0f ? TouchPhase.Moved : TouchPhase.Stationary;
                }
                else if (p.began && m_Active.Count < MaxTouches)
                {
                    r = new TouchRecord
                    {
                        touchId = id,
                        fingerIndex = FreeFinger(),
                        phase = TouchPhase.Began,
                        position = p.position,
                        startPosition = p.position,
                        startTime = now,
                        time = now,
                        endNextFrame = !p.down
                    };
                    m_Active.Add(r);
                }
                p.began = false;
                if (!p.down)
                {
                    m_Pending.Remove(id);
                    m_PendingOrder.Remove(id);
                }
            }
            for (int i = 0; i < MaxTouches; i++) m_Touches[i].Set(m_Active.Find(a => a.fingerIndex == i));
            primaryTouch.Set(m_Active.Count > 0 ? m_Active[0] : null);
        }

        private int FreeFinger()
        {
            for (int i = 0; i < MaxTouches; i++)
            {
                if (!m_Active.Exists(a => a.fingerIndex == i)) return i;
            }
            return MaxTouches - 1;
        }
    }
}
