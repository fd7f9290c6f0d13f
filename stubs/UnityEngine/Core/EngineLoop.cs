// Part of the Unity engine stand-in: the frame loop (the Unity player's part) on a simulated clock, exposed to the start and the tests.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;

namespace UnityEngine
{
    public static class EngineLoop
    {
        static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
        static readonly LoopSynchronizationContext context = new LoopSynchronizationContext();

        /// <summary>Simulated seconds each frame advances the clock by.</summary>
        public static float FrameStep = 1f / 60f;

        /// <summary>Raised at the start of each frame, after Time advanced and before any script runs (input devices commit their state here).</summary>
        public static event Action FrameStarting;

        /// <summary>Raised by ResetWorld, so stand-ins with static state can clear it.</summary>
        public static event Action WorldReset;

        /// <summary>The builder of the game's scene that the start registered; SceneManager.LoadScene runs it again.</summary>
        public static Action SceneBuilder;

        public static bool QuitRequested { get; internal set; }

        static int pendingIO;

        /// <summary>Web requests sent and not yet answered on the loop: while any is, a test keeps the simulated clock at real speed.</summary>
        public static int PendingIO => Volatile.Read(ref pendingIO);
        internal static void BeginIO() => Interlocked.Increment(ref pendingIO);
        internal static void EndIO()
        {
            int n;
            do n = Volatile.Read(ref pendingIO);
            while (n > 0 && Interlocked.CompareExchange(ref pendingIO, n - 1, n) != n);
        }

        /// <summary>Runs the action on the loop's thread during the next frame. Safe from any thread.</summary>
        public static void Post(Action action) => posted.Enqueue(action);

        /// <summary>Destroys every object, clears the clock, queues and settings caches, and installs the loop's synchronization context.</summary>
        public static void ResetWorld()
        {
            World.Clear(false);
            Coroutines.Clear();
            Invoker.Clear();
            while (posted.TryDequeue(out _)) { }
            Volatile.Write(ref pendingIO, 0);
            Time.Reset();
            QuitRequested = false;
            PlayerPrefs.Reload();
            SynchronizationContext.SetSynchronizationContext(context);
            WorldReset?.Invoke();
        }

        /// <summary>Builds the scene with the registered builder, waking its objects after all are made, as a scene load does.</summary>
        public static void BuildScene()
        {
            SynchronizationContext.SetSynchronizationContext(context);
            if (SceneBuilder != null) World.Load(SceneBuilder);
        }

        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++) Frame(FrameStep);
        }

        public static void RunSeconds(float seconds)
        {
            float end = Time.unscaledTime + seconds;
            while (Time.unscaledTime < end - 1e-6f) Frame(FrameStep);
        }

        /// <summary>Steps frames until the condition holds or the simulated seconds run out; returns whether it holds.</summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds)
        {
            float end = Time.unscaledTime + maxSeconds;
            while (!condition())
            {
                if (Time.unscaledTime >= end) return false;
                Frame(FrameStep);
            }
            return true;
        }

        /// <summary>Runs the loop at real speed until Application.Quit, or until the given seconds have passed (none: no limit).</summary>
        public static void RunRealtime(float seconds = -1f)
        {
            var clock = Stopwatch.StartNew();
            double last = 0;
            while (!QuitRequested && (seconds < 0f || clock.Elapsed.TotalSeconds < seconds))
            {
                double now = clock.Elapsed.TotalSeconds;
                Frame((float)Math.Min(0.1, Math.Max(now - last, 1e-4)));
                last = now;
                int sleep = (int)((FrameStep - (clock.Elapsed.TotalSeconds - now)) * 1000);
                if (sleep > 0) Thread.Sleep(sleep);
            }
        }

        static void Frame(float dt)
        {
            SynchronizationContext.SetSynchronizationContext(context);
            Time.BeginFrame(dt);
            FrameStarting?.Invoke();
            World.RunStarts();

            Time.inFixedStep = true;
            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time + 1e-6f)
            {
                Time.fixedTime += Time.fixedDeltaTime;
                World.Broadcast("FixedUpdate");
                Physics.Simulate(Time.fixedDeltaTime);
                Coroutines.Resume("fixed");
            }
            Time.inFixedStep = false;

            World.Broadcast("Update");
            RunPosted();
            Invoker.Run();
            Coroutines.Resume("update");
            World.Broadcast("LateUpdate");
            Coroutines.Resume("end");
            World.FlushDestroys();
        }

        static void RunPosted()
        {
            int n = posted.Count;
            for (int i = 0; i < n && posted.TryDequeue(out Action a); i++)
            {
                try
                {
                    a();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        sealed class LoopSynchronizationContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => posted.Enqueue(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => d(state);
            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public static class Time
    {
        static float scaledDelta, unscaledDelta;
        internal static bool inFixedStep;

        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float fixedTime { get; internal set; }
        public static float deltaTime => inFixedStep ? fixedDeltaTime : scaledDelta;
        public static float unscaledDeltaTime => unscaledDelta;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup => unscaledTime;

        internal static void BeginFrame(float dt)
        {
            frameCount++;
            unscaledDelta = dt;
            scaledDelta = dt * timeScale;
            unscaledTime += dt;
            time += scaledDelta;
        }

        internal static void Reset()
        {
            time = unscaledTime = fixedTime = 0f;
            scaledDelta = unscaledDelta = 0f;
            frameCount = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }
}
