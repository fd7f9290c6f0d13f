// Stand-in for UnityEngine.Cursor (Unity engine): plain state, no effect.
namespace UnityEngine
{
    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        static Cursor()
        {
            EngineLoop.WorldReset += () =>
            {
                visible = true;
                lockState = CursorLockMode.None;
            };
        }

        /// <summary>
        /// These values are only stored; unlike in Unity, the system cursor is never hidden or
        /// locked.
        /// </summary>
        public static bool visible { get; set; } = true;

        public static CursorLockMode lockState { get; set; }
    }
}
