// Part of the Unity engine stand-in: the one scene's objects, their activation, lifecycle and destruction.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    internal static class World
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<(Object obj, float time)> pendingDestroy = new List<(Object, float)>();
        static readonly List<MonoBehaviour> deferred = new List<MonoBehaviour>();
        static bool loading;
        static int sequence;
        static bool behavioursDirty;
        static MonoBehaviour[] ordered = Array.Empty<MonoBehaviour>();

        internal static IEnumerable<T> FindAll<T>(bool includeInactive) where T : Object
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (go.destroyed || (!includeInactive && !go.activeInHierarchy)) continue;
                if (go is T self) yield return self;
                foreach (Component c in go.components.ToArray())
                    if (!c.destroyed && c is T t) yield return t;
            }
        }

        internal static MonoBehaviour[] Ordered()
        {
            if (behavioursDirty)
            {
                behaviours.RemoveAll(b => b.destroyed);
                ordered = behaviours.OrderBy(Order).ThenBy(b => b.sequence).ToArray();
                behavioursDirty = false;
            }
            return ordered;
        }

        /// <summary>
        /// The order comes only from a DefaultExecutionOrder attribute, so an order set in Unity's
        /// Script Execution Order project settings has no effect in this stub.
        /// </summary>
        static int Order(MonoBehaviour b)
            => b.GetType().GetCustomAttributes(typeof(DefaultExecutionOrder), true).FirstOrDefault() is DefaultExecutionOrder o ? o.order : 0;

        internal static void ComponentAdded(Component c)
        {
            Physics.Register(c);
            if (!(c is MonoBehaviour mb)) return;
            mb.sequence = ++sequence;
            behaviours.Add(mb);
            behavioursDirty = true;
            if (loading) deferred.Add(mb);
            else if (mb.gameObject.activeInHierarchy) Wake(mb);
        }

        /// <summary>Builds a scene as Unity loads one: every object is made first, then woken in execution order.</summary>
        internal static void Load(Action build)
        {
            loading = true;
            try
            {
                build();
            }
            finally
            {
                loading = false;
            }
            MonoBehaviour[] toWake = deferred.OrderBy(Order).ThenBy(b => b.sequence).ToArray();
            deferred.Clear();
            foreach (MonoBehaviour mb in toWake)
                if (!mb.destroyed && mb.gameObject.activeInHierarchy) Wake(mb);
        }

        static void Wake(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Messages.Lifecycle(mb, "Awake");
            }
            if (mb.enabled && !mb.enableCalled && !mb.destroyed && mb.gameObject.activeInHierarchy)
            {
                mb.enableCalled = true;
                Messages.Lifecycle(mb, "OnEnable");
            }
        }

        static void Sleep(MonoBehaviour mb, bool stopCoroutines)
        {
            if (stopCoroutines) Coroutines.StopAll(mb);
            if (!mb.enableCalled) return;
            mb.enableCalled = false;
            Messages.Lifecycle(mb, "OnDisable");
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (mb.destroyed || !mb.gameObject.activeInHierarchy) return;
            if (mb.enabled) Wake(mb);
            else Sleep(mb, false);
        }

        /// <summary>Applies a change that may alter activeInHierarchy below the object, then sends the enable/disable messages.</summary>
        internal static void ChangeActivation(GameObject root, Action change)
        {
            List<GameObject> nodes = root.transformRef.SelfAndDescendants().ToList();
            bool[] before = nodes.Select(n => n.activeInHierarchy).ToArray();
            change();
            for (int i = 0; i < nodes.Count; i++)
            {
                GameObject go = nodes[i];
                if (go.destroyed) continue;
                bool after = go.activeInHierarchy;
                if (before[i] == after) continue;
                foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToArray())
                {
                    if (mb.destroyed) continue;
                    if (after) { if (go.activeInHierarchy) Wake(mb); }
                    else Sleep(mb, true);
                }
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            lock (pendingDestroy) pendingDestroy.Add((obj, Time.time + Math.Max(0f, delay)));
        }

        internal static void FlushDestroys()
        {
            List<Object> due;
            lock (pendingDestroy)
            {
                due = pendingDestroy.Where(p => p.time <= Time.time).Select(p => p.obj).ToList();
                pendingDestroy.RemoveAll(p => p.time <= Time.time);
            }
            foreach (Object o in due) DestroyNow(o);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            switch (obj)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform t:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    DestroyComponent(c);
                    c.gameObjectRef?.components.Remove(c);
                    break;
                default:
                    obj.DestroyInternal();
                    break;
            }
        }

        static void DestroyGameObject(GameObject go)
        {
            if (go.destroyed) return;
            foreach (Transform child in go.transformRef.children.ToArray()) DestroyGameObject(child.gameObject);
            foreach (Component c in go.components.ToArray()) DestroyComponent(c);
            go.transformRef.parentRef?.children.Remove(go.transformRef);
            go.transformRef.destroyed = true;
            go.destroyed = true;
            objects.Remove(go);
        }

        static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour mb)
            {
                Sleep(mb, true);
                Invoker.Cancel(mb, null);
                if (mb.awoken) Messages.Lifecycle(mb, "OnDestroy");
                behavioursDirty = true;
            }
            c.DestroyInternal();
        }

        /// <summary>Destroys every object (keeping those marked DontDestroyOnLoad when keepPersistent is set).</summary>
        internal static void Clear(bool keepPersistent)
        {
            foreach (GameObject go in objects.ToArray())
                if (!go.destroyed && go.transformRef.parentRef == null && !(keepPersistent && go.dontDestroyOnLoad))
                    DestroyGameObject(go);
            if (!keepPersistent)
            {
                objects.Clear();
                behaviours.Clear();
                lock (pendingDestroy) pendingDestroy.Clear();
                Physics.Clear();
            }
            behavioursDirty = true;
        }

        internal static void RunStarts()
        {
            foreach (MonoBehaviour mb in Ordered())
                if (!mb.started && mb.isActiveAndEnabled)
                {
                    mb.started = true;
                    Messages.Lifecycle(mb, "Start");
                }
        }

        internal static void Broadcast(string message)
        {
            foreach (MonoBehaviour mb in Ordered())
                if (mb.started && mb.isActiveAndEnabled)
                    Messages.Lifecycle(mb, message);
        }
    }
}
