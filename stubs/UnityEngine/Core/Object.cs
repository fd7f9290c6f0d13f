// Stand-in for UnityEngine.Object (Unity engine): names, "fake null", Destroy, Instantiate and the Find calls.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Object gives each instance a rising id and a destroyed flag. The equality and bool operators
    /// treat a destroyed object as null. Destroy, Instantiate and the Find calls pass the work to
    /// World and Cloner.
    /// </summary>
    public enum FindObjectsSortMode { None, InstanceID }
    public enum FindObjectsInactive { Exclude, Include }

    public class Object
    {
        static int nextId;
        readonly int instanceId = System.Threading.Interlocked.Increment(ref nextId);
        internal bool destroyed;
        string objectName = "";

        public virtual string name { get => objectName; set => objectName = value ?? ""; }
        public int GetInstanceID() => instanceId;
        public override string ToString() => name + " (" + GetType().FullName + ")";
        public override int GetHashCode() => instanceId;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static implicit operator bool(Object exists) => !IsNull(exists);
        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNull(x), yNull = IsNull(y);
            if (xNull || yNull) return xNull && yNull;
            return ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) => !(x == y);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            World.ScheduleDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsNull(obj)) return;
            // allowDestroyingAssets is ignored here. Unity refuses to destroy an asset unless it
            // is true.
            World.DestroyNow(obj);
        }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.dontDestroyOnLoad = true;
        }

        /// <summary>Called when the object is destroyed (assets have nothing to release here).</summary>
        internal virtual void DestroyInternal() { destroyed = true; }

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Clone(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, true, position, rotation);

        public static T FindFirstObjectByType<T>() where T : Object => World.FindAll<T>(false).FirstOrDefault();
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => Sorted(World.FindAll<T>(false), sortMode);
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
            => Sorted(World.FindAll<T>(findObjectsInactive == FindObjectsInactive.Include), sortMode);

        static T[] Sorted<T>(IEnumerable<T> found, FindObjectsSortMode mode) where T : Object
            => mode == FindObjectsSortMode.InstanceID ? found.OrderBy(o => o.GetInstanceID()).ToArray() : found.ToArray();
    }
}
