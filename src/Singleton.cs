/*
 * Three lazy-singleton bases: a plain class built with new T(), a MonoBehaviour that creates its
 * own persistent GameObject, and a scene-placed MonoBehaviour registered in Awake.
 */
using UnityEngine;

public class Singleton<T> where T : class, new() {
    protected static T Instance;
    public static T gi() { return GetInstance(); }
    public static T GetInstance() {
        if (Instance == null) {
            Instance = new T();
        }
        return Instance;
    }
}

public abstract class SingletonBehaviourCreateDontDestroy<T> : MonoBehaviour where T : MonoBehaviour {
    protected static T instance;
    public static T Instance {
        get {
            return gi();
        }
    }
    public static T gi() {
        // Unity's null check also treats a destroyed instance as missing, so a new one is created.
        if (!instance) {
            instance = new GameObject(typeof(T).ToString()).AddComponent<T>();
        }
        return instance;
    }

    protected virtual void Awake() {
        DontDestroyOnLoad(this);
    }

    protected virtual void OnDestroy() {
        // Clearing here lets the next gi() call recreate the object.
        instance = null;
    }
}

public abstract class SingletonBehaviourInScene<T> : CacheBehaviour where T : MonoBehaviour {
    protected static T instance;
    public static T gi() {
        if(instance == null) {
            Debug.LogErrorFormat("Singleton instance[{0}] is null", typeof(T).ToString());
        }
        return instance;
    }

    public static bool HasInstance() {
        return instance != null;
    }

    protected virtual void Awake() {
        if (instance != null) {
            // Later copies keep running but are not registered; the first one to wake stays the
            // instance.
            return;
        }
        instance = this as T;
    }
}
