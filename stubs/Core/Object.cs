// Stand-in for UnityEngine.Object (Unity engine): name, instance id, destroyed-object null semantics, Instantiate (deep copy), Destroy, Find.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>Marks a stand-in's bookkeeping field: Instantiate does not copy it (the copy keeps its fresh value).</summary>
    [AttributeUsage(AttributeTargets.Field)]
    internal sealed class NoCloneAttribute : Attribute { }

    public partial class Object
    {
        [NoClone] static int sNextId;
        [NoClone] int m_InstanceID = --sNextId;
        [NoClone] internal bool m_Destroyed;
        [NoClone] internal bool m_DestroyPending;
        string m_Name = "";

        public string name { get => GetName(); set => SetName(value); }
        internal virtual string GetName() => m_Name;
        internal virtual void SetName(string value) => m_Name = value;

        public override string ToString() => $"{name} ({GetType().FullName})";
        public override bool Equals(object other) => other is Object o ? this == o : (other == null && m_Destroyed);
        public override int GetHashCode() => m_InstanceID;

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_Destroyed;

        public static bool operator ==(Object x, Object y)
        {
            bool xn = IsNull(x), yn = IsNull(y);
            if (xn || yn) return xn && yn;
            return ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object exists) => !IsNull(exists);

        // ---- Instantiate ----
        public static Object Instantiate(Object original) => Clone.Instantiate(original, null, false, default, default, false);
        public static Object Instantiate(Object original, Transform parent) => Clone.Instantiate(original, parent, false, default, default, false);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
            => Clone.Instantiate(original, null, true, position, rotation, true);
        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)Instantiate((Object)original, position, rotation);

        // ---- Destroy ----
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            // Unity destroys the object after the current Update loop; here it stays alive until
            // ProcessDestroyQueue runs with Time.time at or past its due time.
            World.QueueDestroy(obj, Time.time + t);
        }
        public static void DestroyImmediate(Object obj) => World.DestroyNow(obj);

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            go.transform.root.gameObject.m_DontDestroyOnLoad = true;
        }

        // ---- Find ----
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T), false);
        public static Object FindObjectOfType(Type type, bool includeInactive) => World.FindAll(type, includeInactive).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => World.FindAll(typeof(T), false).Cast<T>().ToArray();
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => World.FindAll(typeof(T), includeInactive).Cast<T>().ToArray();
        public static Object[] FindObjectsOfType(Type type)
        {
            // An array of the asked type, as Unity gives, so callers may cast it.
            var found = World.FindAll(type, false).ToArray();
            var typed = (Object[])Array.CreateInstance(type, found.Length);
            Array.Copy(found, typed, found.Length);
            return typed;
        }
    }
}
