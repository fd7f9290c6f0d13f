using UnityEngine;

/// <summary>Hit feel: a brief world slow-down (hitstop) and camera shake, timed in unscaled time.</summary>
public static class HitJuice
{
    private static Runner runner;
    // Visual jitter uses its own generator so it never shifts the game's seeded Random stream.
    private static readonly System.Random jitter = new System.Random();

    /// <summary>Shakes the main camera; a stronger or longer shake in progress is kept.</summary>
    public static void Shake(float intensity, float duration)
    {
        if (intensity <= 0f || duration <= 0f) return;
        Runner r = GetRunner();
        r.shakeIntensity = Mathf.Max(r.CurrentShakeIntensity(), intensity);
        r.shakeDuration = Mathf.Max(r.shakeRemaining, duration);
        r.shakeRemaining = r.shakeDuration;
    }

    /// <summary>
    /// Slows the world to GameBalanceConfig.hitstopTimeScale for <paramref name="duration"/> real
    /// seconds. Ignored while the game is paused, so it never lifts a pause.
    /// </summary>
    public static void HitStop(float duration)
    {
        if (duration <= 0f || Time.timeScale <= 0f) return;
        if (PauseManager.Instance != null && PauseManager.Instance.IsPaused) return;
        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        float scale = Mathf.Clamp(cfg != null ? cfg.hitstopTimeScale : 0.05f, 0.001f, 1f);

        Runner r = GetRunner();
        r.hitstopEnd = Mathf.Max(r.hitstopActive ? r.hitstopEnd : 0f, Time.unscaledTime + duration);
        r.hitstopScale = scale;
        r.hitstopActive = true;
        Time.timeScale = scale;
    }

    private static Runner GetRunner()
    {
        if (runner == null)
        {
            var go = new GameObject("HitJuice");
            Object.DontDestroyOnLoad(go);
            runner = go.AddComponent<Runner>();
        }
        return runner;
    }

    private sealed class Runner : MonoBehaviour
    {
        public bool hitstopActive;
        public float hitstopEnd;
        public float hitstopScale;

        public float shakeIntensity;
        public float shakeDuration;
        public float shakeRemaining;

        private Transform shakenCamera;
        private Vector3 appliedOffset;
        private Vector3 shakenPosition;

        public float CurrentShakeIntensity()
        {
            return shakeRemaining > 0f && shakeDuration > 0f ? shakeIntensity * (shakeRemaining / shakeDuration) : 0f;
        }

        void Update()
        {
            if (hitstopActive && Time.unscaledTime >= hitstopEnd) EndHitstop();
        }

        void LateUpdate()
        {
            if (shakeRemaining <= 0f && shakenCamera == null) return;
            Camera cam = Camera.main;
            Transform camT = cam != null ? cam.transform : null;

            // Take the last offset back out unless something (a follow script) has placed the
            // camera anew this frame.
            if (shakenCamera != null && shakenCamera == camT && camT.position == shakenPosition)
                camT.position -= appliedOffset;
            shakenCamera = null;
            appliedOffset = Vector3.zero;

            if (shakeRemaining <= 0f || camT == null) return;
            float strength = CurrentShakeIntensity();
            shakeRemaining -= Time.unscaledDeltaTime;
            float x = (float)(jitter.NextDouble() * 2.0 - 1.0);
            float y = (float)(jitter.NextDouble() * 2.0 - 1.0);
            appliedOffset = (camT.right * x + camT.up * y) * strength;
            camT.position += appliedOffset;
            shakenCamera = camT;
            shakenPosition = camT.position;
        }

        void OnDestroy()
        {
            if (hitstopActive) EndHitstop();
        }

        private void EndHitstop()
        {
            hitstopActive = false;
            // Left alone if a pause (or anything else) changed the scale meanwhile.
            if (Time.timeScale == hitstopScale) Time.timeScale = 1f;
        }
    }
}
