using System.Collections.Generic;
using UnityEngine;

public static class InterfaceHelper
{
    /// <summary>Every loaded behaviour that implements T (inactive ones too when include_inactive).</summary>
    public static List<T> FindObjects<T>(bool include_inactive) where T : class
    {
        var ret = new List<T>();
        foreach (var behaviour in Object.FindObjectsOfType<MonoBehaviour>(include_inactive))
        {
            if (behaviour is T found)
            {
                ret.Add(found);
            }
        }
        return ret;
    }
}
