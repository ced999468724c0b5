// Stand-in for UnityEngine.MonoBehaviour (Unity engine): coroutines, Invoke, print; lifecycle messages are sent by World.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Coroutines.Start(this, routine);
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
            => Coroutines.Start(this, (IEnumerator)Messages.Invoke(this, methodName, value), methodName);
        public void StopCoroutine(Coroutine routine) => Coroutines.Stop(this, routine);
        public void StopCoroutine(IEnumerator routine) => Coroutines.Stop(this, routine);
        public void StopCoroutine(string methodName) => Coroutines.StopByName(this, methodName);
        public void StopAllCoroutines() => Coroutines.StopAll(this);

        public void Invoke(string methodName, float time) => Coroutines.Start(this, InvokeLater(methodName, time, -1f), methodName, true);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => Coroutines.Start(this, InvokeLater(methodName, time, repeatRate), methodName, true);
        public void CancelInvoke() => Coroutines.StopInvokes(this, null);
        public void CancelInvoke(string methodName) => Coroutines.StopInvokes(this, methodName);
        public bool IsInvoking(string methodName) => Coroutines.IsInvoking(this, methodName);

        IEnumerator InvokeLater(string methodName, float time, float repeatRate)
        {
            if (time > 0f) yield return new WaitForSeconds(time);
            else yield return null;
            while (true)
            {
                Messages.Invoke(this, methodName, null);
                if (repeatRate < 0f) yield break;
                yield return new WaitForSeconds(repeatRate);
            }
        }

        public static void print(object message) => Debug.Log(message);
    }
}
