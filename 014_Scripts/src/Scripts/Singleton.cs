using UnityEngine;

/// <summary>Singleton option: <c>main</c> looks the component up in the scene when none has woken yet.</summary>
public interface ISingletonFindOpt
{
}

/// <summary>Singleton option: <c>main</c> creates the component on a new object when none is found.</summary>
public interface ISingletonCreateOpt
{
}

/// <summary>A plain singleton, made on first use.</summary>
public class Singleton<T> where T : class, new()
{
    private static T _main;
    public static T main => _main ?? (_main = new T());
}

/// <summary>
/// A scene singleton: <c>main</c> is the instance that woke first (Awake registers it, OnDestroy forgets it),
/// found in the scene or created with the ISingletonFindOpt / ISingletonCreateOpt options.
/// </summary>
public class SingletonBehaviour<T> : SMonoBehaviour where T : SingletonBehaviour<T>
{
    private static T _main;

    public static T main
    {
        get
        {
            if (_main == null && typeof(ISingletonFindOpt).IsAssignableFrom(typeof(T)))
                _main = FindObjectOfType<T>(true);
            if (_main == null && typeof(ISingletonCreateOpt).IsAssignableFrom(typeof(T)))
                _main = new GameObject(typeof(T).Name).AddComponent<T>();
            return _main;
        }
    }

    protected virtual void Awake()
    {
        if (_main == null) _main = (T)this;
    }

    protected virtual void OnEnable()
    {
    }

    protected virtual void OnDestroy()
    {
        if (_main == this) _main = null;
    }
}

/// <summary>
/// A scene singleton whose object is kept over scene loads: the first to wake gets OnAwake; one that wakes later
/// hands itself to OnDestroyInAwake (to give its content to <c>main</c>) and its object is destroyed.
/// </summary>
public class SingletonGameObjectBehaviour<T> : SingletonBehaviour<T> where T : SingletonGameObjectBehaviour<T>
{
    protected override void Awake()
    {
        base.Awake();
        if (main != this)
        {
            OnDestroyInAwake();
            Destroy(gameObject);
            return;
        }
        if (transform.parent == null) DontDestroyOnLoad(gameObject);
        OnAwake();
    }

    protected virtual void OnAwake()
    {
    }

    protected virtual void OnDestroyInAwake()
    {
    }
}
