// Part of the Unity engine stand-in: finds and sends the script messages (Awake, Update, OnTriggerEnter...) by reflection, as Unity does.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly ConcurrentDictionary<(Type, string, int), MethodInfo> cache = new ConcurrentDictionary<(Type, string, int), MethodInfo>();

        internal static MethodInfo Find(Type type, string name, int argCount)
            => cache.GetOrAdd((type, name, argCount), key =>
            {
                for (Type t = key.Item1; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
                {
                    MethodInfo m = t.GetMethods(Flags).FirstOrDefault(x => x.Name == key.Item2 && x.GetParameters().Length == key.Item3);
                    if (m != null) return m;
                }
                return null;
            });

        /// <summary>Calls the message if the object has it; an exception is logged as Unity does. An IEnumerator result is returned (Start may be a coroutine).</summary>
        internal static object Send(object target, string name, object arg)
        {
            MethodInfo m = Find(target.GetType(), name, 0);
            object[] args = null;
            if (arg != null)
            {
                MethodInfo withArg = Find(target.GetType(), name, 1);
                if (withArg != null && withArg.GetParameters()[0].ParameterType.IsInstanceOfType(arg)) { m = withArg; args = new[] { arg }; }
            }
            if (m == null) return null;
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        internal static void Lifecycle(MonoBehaviour mb, string name)
        {
            object result = Send(mb, name, null);
            if (result is IEnumerator routine && !mb.destroyed && mb.gameObject.activeInHierarchy) Coroutines.Start(mb, routine);
        }
    }
}
