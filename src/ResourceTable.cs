/*
 * ScriptableObject holding an array of resource path strings and returning itself as its cache
 * object.
 */
using UnityEngine;

public class ResourceTable : ScriptableObject
{
    public string[] mResourcePathes;
    public UnityEngine.Object GetCacheObject() => this;
}
