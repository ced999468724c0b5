// Stand-in for Unity's Object.Instantiate (Unity engine): deep copy of a hierarchy with its components' fields, references re-pointed into the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Clone
    {
        const BindingFlags kFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly object sSkip = new object();

        internal static Object Instantiate(Object original, Transform parent, bool worldStays, Vector3 pos, Quaternion rot, bool setPose)
        {
            if (ReferenceEquals(original, null) || original.m_Destroyed)
                throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                var copy = (Object)World.Create(original.GetType(), null);
                map[original] = copy;
                CopyFields(original, copy, map, false);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject so) World.Scriptables.Add(so);
                return copy;
            }

            var pairs = new List<(object src, object dst)>();
            var root = Build(srcGo, map, pairs);
            foreach (var (src, dst) in pairs) CopyFields(src, dst, map, true);
            root.name = srcGo.name + "(Clone)";

            var t = root.transform;
            if (setPose)
            {
                t.m_Parent = parent;
                t.Siblings.Add(t);
                t.position = pos;
                t.rotation = rot;
            }
            else if (parent != null && worldStays)
            {
                World.RootList.Add(t);
                t.SetParent(parent, true);
            }
            else
            {
                t.m_Parent = parent;
                t.Siblings.Add(t);
            }
            if (root.activeInHierarchy && !root.m_Activated) World.OnActivated(root);
            return (Object)map[original];
        }

        /// <summary>Makes the copy's objects and components (fields not yet copied) and links the copy's hierarchy.</summary>
        static GameObject Build(GameObject src, Dictionary<object, object> map, List<(object, object)> pairs)
        {
            var go = new GameObject(true);
            go.m_ActiveSelf = src.m_ActiveSelf || Host.IsPrefab(src); // a prefab asset is held inactive, its copies are not
            map[src] = go;
            pairs.Add((src, go));
            foreach (var c in src.m_Components)
            {
                var nc = (Component)World.Create(c.GetType(), go);
                go.m_Components.Add(nc);
                if (nc is Transform nt) go.m_Transform = nt;
                if (nc is Behaviour b) World.Behaviours.Add(b);
                map[c] = nc;
                pairs.Add((c, nc));
            }
            foreach (var ch in src.transform.m_Children)
            {
                var cgo = Build(ch.gameObject, map, pairs);
                cgo.transform.m_Parent = go.transform;
                go.transform.m_Children.Add(cgo.transform);
            }
            return go;
        }

        /// <summary>Copies every instance field (not [NoClone]; readonly ones only when not skipReadonly) from src to dst.</summary>
        static void CopyFields(object src, object dst, Dictionary<object, object> map, bool skipReadonly)
        {
            // Private fields without SerializeField are copied too, whereas Unity leaves them at
            // their defaults in the copy.
            for (var t = src.GetType(); t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(kFields))
                {
                    if (f.IsDefined(typeof(NoCloneAttribute)) || (skipReadonly && f.IsInitOnly)) continue;
                    var v = CopyValue(f.GetValue(src), map);
                    if (!ReferenceEquals(v, sSkip)) f.SetValue(dst, v);
                }
        }

        static object CopyValue(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            var type = v.GetType();
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            if (type.IsPrimitive || type.IsEnum || v is string || v is decimal) return v;
            if (v is Delegate) return sSkip; // the copy keeps its own (Unity does not copy delegates)
            if (type.IsValueType)
            {
                if (!HasRefs(type)) return v;
                var boxed = RuntimeHelpers.GetUninitializedObject(type);
                CopyFields(v, boxed, map, false);
                return boxed;
            }
            if (map.TryGetValue(v, out var done)) return done;
            if (v is Array a)
            {
                var na = Array.CreateInstance(type.GetElementType(), a.Length);
                map[v] = na;
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map), i);
                return na;
            }
            // Dictionaries are copied entry by entry here; Unity does not serialize dictionaries,
            // so its copies do not carry their entries.
            if (type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(List<>) || type.GetGenericTypeDefinition() == typeof(Dictionary<,>)))
            {
                var nl = Activator.CreateInstance(type);
                map[v] = nl;
                if (v is IList l) foreach (var e in l) ((IList)nl).Add(CopyValue(e, map));
                else foreach (DictionaryEntry e in (IDictionary)v) ((IDictionary)nl).Add(CopyValue(e.Key, map), CopyValue(e.Value, map));
                return nl;
            }
            if ((type.Attributes & TypeAttributes.Serializable) != 0 && !(type.Namespace ?? "").StartsWith("System"))
            {
                var nc = RuntimeHelpers.GetUninitializedObject(type);
                map[v] = nc;
                CopyFields(v, nc, map, false);
                return nc;
            }
            // Any other object is shared between original and copy, where Unity would leave a
            // field of an unserialized type at its default.
            return v;
        }

        static readonly Dictionary<Type, bool> sHasRefs = new Dictionary<Type, bool>();
        static bool HasRefs(Type t)
        {
            if (sHasRefs.TryGetValue(t, out var r)) return r;
            sHasRefs[t] = false;
            r = false;
            for (var bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
                foreach (var f in bt.GetFields(kFields))
                    if (!f.FieldType.IsValueType || (!f.FieldType.IsPrimitive && !f.FieldType.IsEnum && HasRefs(f.FieldType))) r = true;
            return sHasRefs[t] = r;
        }
    }
}
