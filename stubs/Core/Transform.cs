// Stand-in for UnityEngine.Transform (Unity engine), hierarchy part: parent/children, sibling order, Find, root. The spatial part is in stubs/Math/.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Transform : Component, IEnumerable
    {
        [NoClone] internal Transform m_Parent;
        [NoClone] internal List<Transform> m_Children = new List<Transform>();

        /// <summary>Moves this transform into parent's child list (last) or to the roots; no spatial change. Sends activation changes.</summary>
        internal void SetParentRaw(Transform parent)
        {
            if (m_Parent == parent) return;
            var go = gameObject;
            bool was = go.activeInHierarchy;
            Siblings.Remove(this);
            m_Parent = parent;
            Siblings.Add(this);
            bool now = go.activeInHierarchy;
            if (!was && now) World.OnActivated(go);
            else if (was && !now) World.OnDeactivated(go);
        }

        public int childCount => m_Children.Count;
        public Transform GetChild(int index) => m_Children[index];
        public Transform root { get { var t = this; while (t.m_Parent != null) t = t.m_Parent; return t; } }

        public Transform Find(string n)
        {
            var t = this;
            foreach (var seg in n.Split('/'))
            {
                if (seg == "..") { t = t.m_Parent; if (t == null) return null; continue; }
                if (seg == "" || seg == ".") continue;
                Transform next = null;
                foreach (var c in t.m_Children) if (c.name == seg) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        public IEnumerator GetEnumerator() => m_Children.ToArray().GetEnumerator();

        internal List<Transform> Siblings => m_Parent != null ? m_Parent.m_Children : World.RootList;
    }
}
