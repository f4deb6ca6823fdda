// Stand-in for the Unity engine (UnityEngine): GameObject (components, active state, lookups). Not the real engine.
using System;
using System.Collections.Generic;

namespace UnityEngine;

public sealed class GameObject : Object
{
    internal readonly List<Component> components = new List<Component>();
    internal bool selfActive = true;
    /// <summary>While Destroy sends OnDisable/OnDestroy; the object counts as inactive.</summary>
    internal bool dying;

    public string tag { get; set; } = "Untagged";
    public int layer { get; set; }
    public Transform transform { get; }
    public GameObject gameObject => this;
    public bool activeSelf => selfActive;

    public GameObject(string name)
    {
        this.name = name;
        Engine.objects.Add(this);
        transform = new Transform();
        Attach(transform);
    }

    public bool activeInHierarchy => !destroyed && !dying && selfActive
        && (transform.parentTransform == null || transform.parentTransform.gameObject.activeInHierarchy);

    /// <summary>Activating sends Awake (first time) and OnEnable down the hierarchy; deactivating sends
    /// OnDisable and stops the hierarchy's coroutines.</summary>
    public void SetActive(bool value)
    {
        if (selfActive == value || destroyed)
            return;
        bool was = activeInHierarchy;
        selfActive = value;
        Engine.HierarchyChanged(this, was);
    }

    /// <summary>On an object active in the hierarchy the component gets Awake and OnEnable at once.</summary>
    public T AddComponent<T>() where T : Component
    {
        var c = (T)Activator.CreateInstance(typeof(T), true);
        Attach(c);
        if (activeInHierarchy)
            Engine.Wake(c);
        return c;
    }

    internal void Attach(Component c)
    {
        c.gameObject = this;
        components.Add(c);
        if (c is Behaviour b)
            Engine.behaviours.Add(b);
    }

    public T GetComponent<T>()
    {
        return components.Find(c => c is T) is T found ? found : default(T);
    }

    /// <summary>Depth first from this object; inactive objects are skipped unless includeInactive.</summary>
    public T GetComponentInChildren<T>(bool includeInactive = false)
    {
        var list = new List<T>();
        Collect(this, includeInactive, list, true);
        return list.Count > 0 ? list[0] : default(T);
    }

    public T[] GetComponentsInChildren<T>(bool includeInactive = false)
    {
        var list = new List<T>();
        Collect(this, includeInactive, list, false);
        return list.ToArray();
    }

    static void Collect<T>(GameObject go, bool includeInactive, List<T> list, bool firstOnly)
    {
        if (!includeInactive && !go.activeInHierarchy)
            return;
        foreach (var c in go.components)
        {
            if (c is T found && (!firstOnly || list.Count == 0))
                list.Add(found);
        }
        foreach (var child in go.transform.children)
        {
            if (!firstOnly || list.Count == 0)
                Collect(child.gameObject, includeInactive, list, firstOnly);
        }
    }
}
