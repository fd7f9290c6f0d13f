// Part of the Unity engine stand-in: Instantiate. Copies what Unity serializes (public and [SerializeField] fields of
// serializable types, deep for [Serializable] classes, arrays and lists), points references inside the copied hierarchy
// at the copies, leaves everything else at its initial value, then wakes the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) return CloneAsset(original);

            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyHierarchy(source, map);
            copy.name = source.name + "(Clone)";
            foreach (var pair in map.ToArray())
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, c.GetType(), map);

            Transform t = copy.transformRef, st = source.transformRef;
            if (parent != null) t.SetParent(parent, false);
            if (position.HasValue)
            {
                t.position = position.Value;
                t.rotation = rotation.Value;
            }
            else if (parent == null || worldPositionStays)
            {
                t.position = st.position;
                t.rotation = st.rotation;
            }
            if (source.activeSelf) copy.SetActive(true);
            return map[original];
        }

        static GameObject CopyHierarchy(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name);
            go.SetActiveSilently(false);
            go.tag = src.tag;
            go.layer = src.layer;
            map[src] = go;
            if (src.transformRef is RectTransform srt)
            {
                go.transformRef.ReplaceWithRectTransform();
                var rt = (RectTransform)go.transformRef;
                rt.anchorMin = srt.anchorMin;
                rt.anchorMax = srt.anchorMax;
                rt.pivot = srt.pivot;
                rt.sizeDelta = srt.sizeDelta;
            }
            go.transformRef.localPosition = src.transformRef.localPosition;
            go.transformRef.localRotation = src.transformRef.localRotation;
            go.transformRef.localScale = src.transformRef.localScale;
            map[src.transformRef] = go.transformRef;
            foreach (Component c in src.components)
            {
                if (c.destroyed || c is Transform) continue;
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.gameObjectRef = go;
                go.components.Add(cc);
                if (c is Behaviour b) ((Behaviour)cc).EnabledSilently = b.enabled;
                map[c] = cc;
                World.ComponentAdded(cc);
            }
            foreach (Transform child in src.transformRef.children)
            {
                GameObject childCopy = CopyHierarchy(child.gameObject, map);
                childCopy.transformRef.parentRef = go.transformRef;
                go.transformRef.children.Add(childCopy.transformRef);
                childCopy.SetActiveSilently(child.gameObject.activeSelf);
            }
            return go;
        }

        static Object CloneAsset(Object original)
        {
            Type type = original.GetType();
            ConstructorInfo copyCtor = type.GetConstructor(new[] { type });
            Object copy = copyCtor != null ? (Object)copyCtor.Invoke(new object[] { original }) : (Object)Activator.CreateInstance(type, true);
            if (copyCtor == null) CopyFields(original, copy, type, new Dictionary<Object, Object>());
            copy.name = original.name + "(Clone)";
            return copy;
        }

        static void CopyFields(object src, object dst, Type type, Dictionary<Object, Object> map)
        {
            for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (!IsSerialized(f)) continue;
                    object value = f.GetValue(src);
                    if (TryCopyValue(value, f.FieldType, map, out object copied)) f.SetValue(dst, copied);
                }
            }
        }

        static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            if (f.IsPublic) return true;
            return f.GetCustomAttribute<SerializeField>() != null;
        }

        static bool TryCopyValue(object value, Type declared, Dictionary<Object, Object> map, out object copied)
        {
            copied = null;
            if (typeof(Object).IsAssignableFrom(declared))
            {
                copied = value is Object o && map.TryGetValue(o, out Object mapped) ? mapped : value;
                return true;
            }
            if (declared.IsPrimitive || declared.IsEnum || declared == typeof(string) || declared == typeof(decimal))
            {
                copied = value;
                return true;
            }
            // A null array, list or [Serializable] object stays null in the copy; Unity's
            // serializer would give an empty array or list and a new default object.
            if (value == null)
            {
                return declared.IsArray || IsList(declared) || IsSerializableClass(declared);
            }
            if (declared.IsArray)
            {
                Type el = declared.GetElementType();
                var src = (Array)value;
                var arr = Array.CreateInstance(el, src.Length);
                for (int i = 0; i < src.Length; i++)
                    if (TryCopyValue(src.GetValue(i), el, map, out object item)) arr.SetValue(item, i);
                copied = arr;
                return true;
            }
            if (IsList(declared))
            {
                Type el = declared.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(declared);
                foreach (object item in (IList)value)
                    list.Add(TryCopyValue(item, el, map, out object c) ? c : null);
                copied = list;
                return true;
            }
            // Any struct is copied whole, so a list or class inside it stays shared and object
            // references inside it are not pointed at the copies; Unity copies [Serializable]
            // structs field by field and skips other user-defined structs.
            if (declared.IsValueType)
            {
                copied = value;
                return true;
            }
            if (IsSerializableClass(declared))
            {
                // The runtime type is used, so a subclass instance stays a subclass in the copy;
                // Unity serializes such a field by its declared type, so its copy would be of the
                // declared class.
                object inst = Activator.CreateInstance(value.GetType(), true);
                CopyFields(value, inst, value.GetType(), map);
                copied = inst;
                return true;
            }
            return false;
        }

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        static bool IsSerializableClass(Type t) => t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly && !typeof(Delegate).IsAssignableFrom(t) && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
    }
}
