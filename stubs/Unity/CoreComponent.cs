// Stand-in for the Unity engine (UnityEngine): Component, Behaviour and MonoBehaviour (coroutines, Invoke). Not the real engine.
using System.Collections;

namespace UnityEngine;

public class Component : Object
{
    static int nextId;
    internal readonly int id = ++nextId;
    internal bool awoken;

    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;

    public override string name
    {
        get { return gameObject.name; }
        set { gameObject.name = value; }
    }

    public T GetComponent<T>()
    {
        return gameObject.GetComponent<T>();
    }

    public T GetComponentInChildren<T>(bool includeInactive = false)
    {
        return gameObject.GetComponentInChildren<T>(includeInactive);
    }

    public T[] GetComponentsInChildren<T>(bool includeInactive = false)
    {
        return gameObject.GetComponentsInChildren<T>(includeInactive);
    }
}

public class Behaviour : Component
{
    internal bool enabledFlag = true;

    /// <summary>On a script of an active object, switching sends OnEnable / OnDisable.</summary>
    public bool enabled
    {
        get { return enabledFlag; }
        set
        {
            if (enabledFlag != value)
            {
                enabledFlag = value;
                Engine.RefreshEnabled(this);
            }
        }
    }

    internal bool isActiveAndEnabled => enabledFlag && !destroyed && gameObject.activeInHierarchy;
}

/// <summary>The game's scripts; the engine finds their messages (Awake, Start, Update...) by name.</summary>
public class MonoBehaviour : Behaviour
{
    /// <summary>Between OnEnable and OnDisable.</summary>
    internal bool enabledActive;
    internal bool started;

    /// <summary>Runs the routine at once up to its first yield; the frame loop resumes it.</summary>
    public Coroutine StartCoroutine(IEnumerator routine)
    {
        if (!gameObject.activeInHierarchy)
        {
            Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
            return null;
        }
        var c = new Coroutine(this, routine);
        Engine.coroutines.Add(c);
        c.Run();
        return c;
    }

    /// <summary>Only a coroutine this script started; null is ignored.</summary>
    public void StopCoroutine(Coroutine routine)
    {
        if (routine != null && ReferenceEquals(routine.owner, this))
            routine.finished = true;
    }

    public void StopAllCoroutines()
    {
        Engine.coroutines.ForEach(c => c.finished |= ReferenceEquals(c.owner, this));
    }

    /// <summary>Calls the parameterless method of that name after time scaled seconds.</summary>
    public void Invoke(string methodName, float time)
    {
        Engine.invokes.Add((this, methodName, Time.time + time));
    }

    public static void print(object message)
    {
        Debug.Log(message);
    }
}
