// Stand-in for UnityEngine.Events (Unity engine): UnityAction delegates and UnityEvent with runtime listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public partial class UnityEvent
    {
        // Runtime listeners only; a copy made by Instantiate starts without them, as in Unity.
        [NoClone] List<UnityAction> mCallList;
        List<UnityAction> mCalls => mCallList ??= new List<UnityAction>();

        public void AddListener(UnityAction call) => mCalls.Add(call);

        // Listeners added or removed during Invoke take effect on the next Invoke.
        public void Invoke()
        {
            foreach (var c in mCalls.ToArray()) c();
        }
    }

    [Serializable]
    public partial class UnityEvent<T0>
    {
        // Runtime listeners only; a copy made by Instantiate starts without them, as in Unity.
        [NoClone] List<UnityAction<T0>> mCallList;
        List<UnityAction<T0>> mCalls => mCallList ??= new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => mCalls.Add(call);
        public void RemoveAllListeners() => mCalls.Clear();

        public void Invoke(T0 arg0)
        {
            foreach (var c in mCalls.ToArray()) c(arg0);
        }
    }

    [Serializable]
    public partial class UnityEvent<T0, T1>
    {
        // Runtime listeners only; a copy made by Instantiate starts without them, as in Unity.
        [NoClone] List<UnityAction<T0, T1>> mCallList;
        List<UnityAction<T0, T1>> mCalls => mCallList ??= new List<UnityAction<T0, T1>>();

        public void AddListener(UnityAction<T0, T1> call) => mCalls.Add(call);
        public void RemoveAllListeners() => mCalls.Clear();

        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (var c in mCalls.ToArray()) c(arg0, arg1);
        }
    }
}
