// Stand-in for the Unity engine's object world: registry of live objects, lifecycle messages, destroy queue.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class World
    {
        internal static readonly List<GameObject> GameObjects = new List<GameObject>();
        internal static readonly List<Transform> RootList = new List<Transform>();
        internal static readonly List<Behaviour> Behaviours = new List<Behaviour>();
        internal static readonly List<ScriptableObject> Scriptables = new List<ScriptableObject>();
        static readonly List<(Object obj, float due)> sPending = new List<(Object, float)>();

        internal static void Register(GameObject go) => GameObjects.Add(go);
        internal static IEnumerable<GameObject> AllGameObjects() => GameObjects.Where(g => !g.m_Destroyed).ToArray();
        internal static IEnumerable<GameObject> Roots() => RootList.Select(t => t.gameObject).ToArray();

        /// <summary>Creates an instance whose gameObject is set before its constructor and field initialisers run.</summary>
        internal static Object Create(Type type, GameObject owner)
        {
            var o = RuntimeHelpers.GetUninitializedObject(type);
            if (o is Component c) c.m_GameObject = owner;
            var ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            try { ctor?.Invoke(o, null); }
            catch (TargetInvocationException e) { throw e.InnerException; }
            FillSerializedNulls(o);
            return (Object)o;
        }

        /// <summary>As Unity's serializer does: a null serialized field of a [Serializable] class, a list or an array gets an empty value.</summary>
        static void FillSerializedNulls(object o, int depth = 0)
        {
            for (var t = o.GetType(); t != null && t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Readonly fields are also filled here; Unity's serializer skips them.
                    if ((!f.IsPublic && !f.IsDefined(typeof(SerializeField))) || f.IsNotSerialized || f.GetValue(o) != null) continue;
                    var ft = f.FieldType;
                    if (ft.IsArray) f.SetValue(o, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft.IsClass && !typeof(Object).IsAssignableFrom(ft) && !ft.IsAbstract && ft != typeof(string)
                             && (ft.IsSerializable || ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
                             && ft.GetConstructor(Type.EmptyTypes) != null)
                    {
                        f.SetValue(o, Activator.CreateInstance(ft));
                        if (depth < 10) FillSerializedNulls(f.GetValue(o), depth + 1); // nested classes too, to Unity's depth limit
                    }
                }
        }

        /// <summary>Objects of go's subtree, depth first, parent before children; inactive branches only if includeInactive.</summary>
        internal static IEnumerable<GameObject> Subtree(GameObject go, bool includeInactive)
        {
            if (!includeInactive && !go.activeInHierarchy) yield break;
            yield return go;
            foreach (var c in go.transform.m_Children.ToArray())
                foreach (var g in Subtree(c.gameObject, includeInactive)) yield return g;
        }

        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            foreach (var go in AllGameObjects())
            {
                if (!includeInactive && !go.activeInHierarchy || Host.IsPrefab(go.transform.root.gameObject)) continue; // prefab assets are not in the scene
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (var c in go.m_Components.ToArray())
                    if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
            }
            foreach (var so in Scriptables.ToArray())
                if (!so.m_Destroyed && type.IsInstanceOfType(so)) yield return so;
        }

        // ---- components ----
        internal static Component AddComponent(GameObject go, Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type)) return ReplaceTransform(go, type);
            // Only the first type named by each RequireComponent is added here; Unity also adds
            // the second and third types that the attribute can name.
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (go.GetComponent(rc.m_Type0) == null) AddComponent(go, rc.m_Type0);
            var c = (Component)Create(type, go);
            go.m_Components.Add(c);
            if (c is Behaviour b)
            {
                Behaviours.Add(b);
                if (go.activeInHierarchy) AwakeAndEnable(b);
            }
            return c;
        }

        static Component ReplaceTransform(GameObject go, Type type)
        {
            var old = go.m_Transform;
            if (type.IsInstanceOfType(old)) return old;
            var nt = (Transform)Create(type, go);
            foreach (var f in typeof(Transform).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (!f.IsDefined(typeof(NoCloneAttribute))) f.SetValue(nt, f.GetValue(old));
            var sib = old.Siblings;
            nt.m_Parent = old.m_Parent;
            sib[sib.IndexOf(old)] = nt;
            nt.m_Children = old.m_Children;
            foreach (var ch in nt.m_Children) ch.m_Parent = nt;
            old.m_Children = new List<Transform>();
            go.m_Components[go.m_Components.IndexOf(old)] = nt;
            go.m_Transform = nt;
            old.m_Destroyed = true;
            return nt;
        }

        // ---- lifecycle ----
        static void AwakeAndEnable(Behaviour b)
        {
            if (!b.m_Awoken)
            {
                b.m_Awoken = true;
                Messages.Call(b, "Awake");
            }
            if (b.m_Enabled && !b.m_Destroyed && b.gameObject.activeInHierarchy) EnableBehaviour(b);
        }

        internal static void EnableBehaviour(Behaviour b)
        {
            if (!b.m_Awoken) { AwakeAndEnable(b); return; }
            if (b.m_EnableCalled) return;
            b.m_EnableCalled = true;
            Messages.Call(b, "OnEnable");
        }

        internal static void DisableBehaviour(Behaviour b)
        {
            if (!b.m_EnableCalled) return;
            b.m_EnableCalled = false;
            Messages.Call(b, "OnDisable");
        }

        /// <summary>go has just become active in the hierarchy: Awake/OnEnable down its active subtree.</summary>
        internal static void OnActivated(GameObject go)
        {
            if (!go.m_ActiveSelf || go.m_Destroyed) return;
            go.m_Activated = true;
            foreach (var c in go.m_Components.ToArray())
            {
                if (!go.activeInHierarchy) return;
                if (c is Behaviour b && !b.m_Destroyed) AwakeAndEnable(b);
            }
            foreach (var ch in go.transform.m_Children.ToArray())
                if (go.activeInHierarchy) OnActivated(ch.gameObject);
        }

        /// <summary>go has just become inactive in the hierarchy: OnDisable down its subtree, its coroutines stop.</summary>
        internal static void OnDeactivated(GameObject go)
        {
            foreach (var c in go.m_Components.ToArray())
                if (c is Behaviour b)
                {
                    DisableBehaviour(b);
                    if (b is MonoBehaviour mb) Coroutines.StopAll(mb);
                }
            foreach (var ch in go.transform.m_Children.ToArray())
                if (ch.gameObject.m_ActiveSelf) OnDeactivated(ch.gameObject);
        }

        // ---- destroy ----
        internal static void QueueDestroy(Object obj, float due)
        {
            obj.m_DestroyPending = true;
            sPending.Add((obj, due));
        }

        internal static void ProcessDestroyQueue()
        {
            var due = sPending.Where(p => p.due <= Time.time).ToArray();
            sPending.RemoveAll(p => p.due <= Time.time);
            foreach (var p in due) DestroyNow(p.obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.m_Destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    if (go.activeInHierarchy) OnDeactivated(go);
                    DestroyTree(go);
                    go.transform.Siblings.Remove(go.transform);
                    go.transform.m_Parent = null;
                    break;
                case Transform t:
                    Debug.LogError("Destroying the transform component is not allowed.");
                    break;
                case Component c:
                    if (c is Behaviour b)
                    {
                        DisableBehaviour(b);
                        if (b is MonoBehaviour mb) Coroutines.StopAll(mb);
                        if (b.m_Awoken) Messages.Call(b, "OnDestroy");
                        Behaviours.Remove(b);
                    }
                    c.gameObject?.m_Components.Remove(c);
                    c.m_Destroyed = true;
                    break;
                default:
                    if (obj is ScriptableObject so)
                    {
                        Messages.Call(so, "OnDisable");
                        Messages.Call(so, "OnDestroy");
                        Scriptables.Remove(so);
                    }
                    obj.m_Destroyed = true;
                    break;
            }
        }

        static void DestroyTree(GameObject go)
        {
            foreach (var c in go.m_Components.ToArray())
                if (c is Behaviour b)
                {
                    if (b.m_Awoken) Messages.Call(b, "OnDestroy");
                    Behaviours.Remove(b);
                }
            foreach (var ch in go.transform.m_Children.ToArray()) DestroyTree(ch.gameObject);
            foreach (var c in go.m_Components) c.m_Destroyed = true;
            go.m_Destroyed = true;
            GameObjects.Remove(go);
        }

        /// <summary>Destroys every root object not marked DontDestroyOnLoad (a scene switch).</summary>
        internal static void DestroySceneObjects()
        {
            foreach (var t in RootList.ToArray())
                if (!t.gameObject.m_DontDestroyOnLoad) DestroyNow(t.gameObject);
        }

        // ---- frame ----
        internal static void StartAndUpdate()
        {
            foreach (var b in Behaviours.ToArray())
                if (b is MonoBehaviour && !b.m_Started && b.isActiveAndEnabled)
                {
                    b.m_Started = true;
                    Messages.Call(b, "Start");
                }
            // fixed steps up to the current time, deltaTime reading fixedDeltaTime inside them
            float dt = Time.deltaTime;
            // Catch-up fixed steps have no per-frame limit here; Unity bounds them through
            // Time.maximumDeltaTime.
            while (Time.fixedDeltaTime > 0f && Time.fixedTime + Time.fixedDeltaTime <= Time.time + 1e-5f)
            {
                Time.fixedTime += Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                foreach (var b in Behaviours.ToArray())
                    if (b.m_Started && b.isActiveAndEnabled) Messages.Call(b, "FixedUpdate");
            }
            Time.deltaTime = dt;
            foreach (var b in Behaviours.ToArray())
                if (b.m_Started && b.isActiveAndEnabled) Messages.Call(b, "Update");
        }

        internal static void SendToAll(string message)
        {
            foreach (var b in Behaviours.ToArray())
                if (b is MonoBehaviour && !b.m_Destroyed) Messages.Call(b, message);
        }

        internal static void LateUpdate()
        {
            foreach (var b in Behaviours.ToArray())
                if (b.m_Started && b.isActiveAndEnabled) Messages.Call(b, "LateUpdate");
        }

        internal static void Clear()
        {
            foreach (var t in RootList.ToArray())
                try { DestroyNow(t.gameObject); } catch (Exception e) { Debug.LogException(e); }
            foreach (var so in Scriptables.ToArray())
                try { DestroyNow(so); } catch (Exception e) { Debug.LogException(e); }
            GameObjects.Clear();
            RootList.Clear();
            Behaviours.Clear();
            Scriptables.Clear();
            sPending.Clear();
        }
    }

    /// <summary>Finds and calls message methods (Awake, Update, SendMessage targets) by reflection.</summary>
    internal static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo[]> sCache = new Dictionary<(Type, string), MethodInfo[]>();

        static MethodInfo[] Find(Type type, string name)
        {
            if (sCache.TryGetValue((type, name), out var ms)) return ms;
            var list = new List<MethodInfo>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1
                        && !list.Any(x => x.GetBaseDefinition() == m.GetBaseDefinition() || SameSig(x, m)))
                        list.Add(m);
            return sCache[(type, name)] = list.ToArray();
        }

        static bool SameSig(MethodInfo a, MethodInfo b)
            => a.GetParameters().Select(p => p.ParameterType).SequenceEqual(b.GetParameters().Select(p => p.ParameterType));

        /// <summary>Lifecycle message: a parameterless method; an IEnumerator result runs as a coroutine. Exceptions are logged.</summary>
        internal static void Call(Object target, string name)
        {
            var m = Find(target.GetType(), name).FirstOrDefault(x => x.GetParameters().Length == 0);
            if (m == null) return;
            try
            {
                var r = m.Invoke(target, null);
                if (r is System.Collections.IEnumerator e && target is MonoBehaviour mb) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException, target); }
        }

        /// <summary>SendMessage: calls the method with value (or without a parameter); true when a receiver existed.</summary>
        internal static bool Send(MonoBehaviour target, string name, object value)
        {
            var ms = Find(target.GetType(), name);
            var m = ms.FirstOrDefault(x => x.GetParameters().Length == 1 && (value == null ? !x.GetParameters()[0].ParameterType.IsValueType : x.GetParameters()[0].ParameterType.IsInstanceOfType(value)))
                    ?? ms.FirstOrDefault(x => x.GetParameters().Length == 0);
            if (m == null) return false;
            try { m.Invoke(target, m.GetParameters().Length == 1 ? new[] { value } : null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException, target); }
            return true;
        }
    }
}
