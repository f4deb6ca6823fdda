// Stand-in for the Unity engine (UnityEngine): Engine, the host's frame loop, and the script life cycle. Not the real engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine;

/// <summary>The host's side of the stand-in: it drives the frames.</summary>
public static class Engine
{
    const float Epsilon = 1e-5f;
    internal static readonly List<GameObject> objects = new List<GameObject>();
    internal static readonly List<Behaviour> behaviours = new List<Behaviour>();
    internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
    internal static readonly List<(MonoBehaviour owner, string method, float due)> invokes = new List<(MonoBehaviour, string, float)>();
    internal static readonly List<(Object target, float due)> pendingDestroys = new List<(Object, float)>();
    static readonly Dictionary<(Type, string, Type), MethodInfo> messages = new Dictionary<(Type, string, Type), MethodInfo>();

    public static bool quitRequested { get; internal set; }

    /// <summary>One frame: input, time, Start, collisions, Update, Invokes, coroutines, animators, LateUpdate, Destroys.</summary>
    public static void Step(float deltaTime)
    {
        Input.NewFrame();
        Time.frameCount++;
        Time.unscaledDeltaTime = deltaTime;
        // deltaTime is not capped here; Unity limits it to Time.maximumDeltaTime.
        Time.deltaTime = deltaTime * Time.timeScale;
        Time.time += Time.deltaTime;
        Time.unscaledTime += deltaTime;
        foreach (var b in behaviours.ToArray())
        {
            if (b is MonoBehaviour mb && !mb.started && mb.awoken && mb.isActiveAndEnabled)
            {
                mb.started = true;
                if (Send(mb, "Start") is IEnumerator routine)
                    mb.StartCoroutine(routine);
            }
        }
        // In this stub physics steps exactly once per frame and FixedUpdate is never sent; Unity
        // runs physics and FixedUpdate on a fixed timestep, zero or more times a frame.
        Physics2DWorld.Step();
        RunScripts("Update");
        foreach (var i in invokes.FindAll(i => i.due <= Time.time + Epsilon))
        {
            invokes.Remove(i);
            if (!i.owner)
                continue;
            if (FindMessage(i.owner.GetType(), i.method, null) == null)
                Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called.");
            Send(i.owner, i.method);
        }
        foreach (var c in coroutines.ToArray())
        {
            if (!c.finished && c.Ready())
                c.Run();
        }
        coroutines.RemoveAll(c => c.finished);
        foreach (var b in behaviours.ToArray())
        {
            if (b is Animator a && a.isActiveAndEnabled)
                a.Advance(Time.deltaTime);
        }
        RunScripts("LateUpdate");
        int index;
        while ((index = pendingDestroys.FindIndex(p => p.due <= Time.time + Epsilon)) >= 0)
        {
            var target = pendingDestroys[index].target;
            pendingDestroys.RemoveAt(index);
            DestroyNow(target);
        }
        objects.RemoveAll(o => o.destroyed);
        behaviours.RemoveAll(b => b.destroyed);
    }

    /// <summary>For tests: every object destroyed at once (no messages), Time back to 0 and timeScale 1;
    /// Input, the quit flag, coroutines, pending Invokes and Destroys cleared.</summary>
    public static void Reset()
    {
        foreach (var go in objects)
        {
            go.destroyed = true;
            go.components.ForEach(c => c.destroyed = true);
        }
        objects.Clear();
        behaviours.Clear();
        coroutines.Clear();
        invokes.Clear();
        pendingDestroys.Clear();
        Physics2DWorld.contacts.Clear();
        Time.time = Time.deltaTime = Time.unscaledDeltaTime = Time.unscaledTime = 0;
        Time.timeScale = 1;
        Time.frameCount = 0;
        Input.Reset();
        quitRequested = false;
    }

    static void RunScripts(string message)
    {
        foreach (var b in behaviours.ToArray())
        {
            if (b is MonoBehaviour mb && mb.started && mb.isActiveAndEnabled)
                Send(mb, message);
        }
    }

    /// <summary>A GameObject gets OnDisable and OnDestroy down its hierarchy, then it and its children equal null.</summary>
    static void DestroyNow(Object target)
    {
        // Destroying a Transform is silently ignored here; Unity logs an error that this is not
        // allowed.
        if (target.destroyed || target is Transform)
            return;
        if (target is GameObject go)
        {
            bool was = go.activeInHierarchy;
            go.dying = true;
            if (was)
                Deactivate(go);
            go.transform.parentTransform?.children.Remove(go.transform);
            go.transform.parentTransform = null;
            Finish(go);
            return;
        }
        if (target is MonoBehaviour mb)
        {
            if (mb.enabledActive)
            {
                mb.enabledActive = false;
                Send(mb, "OnDisable");
            }
            if (mb.awoken)
                Send(mb, "OnDestroy");
            mb.StopAllCoroutines();
        }
        (target as Component)?.gameObject.components.Remove((Component)target);
        target.destroyed = true;
    }

    static void Finish(GameObject go)
    {
        foreach (var c in go.components.ToArray())
        {
            if (c is MonoBehaviour mb && mb.awoken)
                Send(mb, "OnDestroy");
        }
        foreach (var child in go.transform.children.ToArray())
            Finish(child.gameObject);
        go.destroyed = true;
        foreach (var c in go.components)
        {
            c.destroyed = true;
            (c as MonoBehaviour)?.StopAllCoroutines();
        }
    }

    /// <summary>On an active object: Awake the first time, then OnEnable if enabled.</summary>
    internal static void Wake(Component c)
    {
        if (!c.awoken)
        {
            c.awoken = true;
            if (c is MonoBehaviour mb)
                Send(mb, "Awake");
        }
        if (c is Behaviour b)
            RefreshEnabled(b);
    }

    /// <summary>After SetActive or SetParent: activation or deactivation if activeInHierarchy changed.</summary>
    internal static void HierarchyChanged(GameObject go, bool wasActive)
    {
        bool now = go.activeInHierarchy;
        if (now && !wasActive)
            Activate(go);
        else if (!now && wasActive)
            Deactivate(go);
    }

    internal static void Activate(GameObject go)
    {
        foreach (var c in go.components.ToArray())
        {
            if (!go.activeInHierarchy)
                return;
            if (!c.destroyed)
                Wake(c);
        }
        foreach (var child in go.transform.children.ToArray())
        {
            if (child.gameObject.activeSelf && go.activeInHierarchy)
                Activate(child.gameObject);
        }
    }

    /// <summary>OnDisable, and the scripts' coroutines stop.</summary>
    static void Deactivate(GameObject go)
    {
        foreach (var c in go.components.ToArray())
        {
            if (c is Behaviour b)
                RefreshEnabled(b);
            (c as MonoBehaviour)?.StopAllCoroutines();
        }
        foreach (var child in go.transform.children.ToArray())
        {
            if (child.gameObject.activeSelf)
                Deactivate(child.gameObject);
        }
    }

    /// <summary>OnEnable or OnDisable when a script's enabled-and-active state changes.</summary>
    internal static void RefreshEnabled(Behaviour b)
    {
        if (b is MonoBehaviour mb && mb.enabledActive != (mb.awoken && mb.isActiveAndEnabled))
        {
            mb.enabledActive = !mb.enabledActive;
            Send(mb, mb.enabledActive ? "OnEnable" : "OnDisable");
        }
    }

    /// <summary>Like SendMessage: every script on the object, enabled or not; false if none has the method.</summary>
    internal static bool SendToObject(GameObject go, string message, object arg)
    {
        bool found = false;
        foreach (var c in go.components.ToArray())
        {
            if (go.activeInHierarchy && c is MonoBehaviour mb && !mb.destroyed && FindMessage(mb.GetType(), message, arg?.GetType()) != null)
            {
                found = true;
                Send(mb, message, arg);
            }
        }
        return found;
    }

    /// <summary>Calls the method of that name (any visibility, most-derived first) and returns its result;
    /// an exception is logged and the frame goes on, as in the engine.</summary>
    internal static object Send(MonoBehaviour target, string message, object arg = null)
    {
        var method = FindMessage(target.GetType(), message, arg?.GetType());
        try
        {
            return method?.Invoke(target, method.GetParameters().Length == 0 ? null : new[] { arg });
        }
        catch (TargetInvocationException e)
        {
            LogException(e.InnerException);
            return null;
        }
    }

    /// <summary>A method with no parameters, or with one taking argType.</summary>
    static MethodInfo FindMessage(Type type, string message, Type argType)
    {
        var key = (type, message, argType);
        if (messages.TryGetValue(key, out var found))
            return found;
        for (var t = type; found == null && t != typeof(MonoBehaviour); t = t.BaseType)
        {
            foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                var ps = m.GetParameters();
                if (m.Name == message && !m.ContainsGenericParameters
                    && (ps.Length == 0 || (ps.Length == 1 && argType != null && ps[0].ParameterType.IsAssignableFrom(argType))))
                {
                    found = m;
                    break;
                }
            }
        }
        return messages[key] = found;
    }

    internal static void LogException(Exception e)
    {
        Debug.LogError(e.ToString());
    }
}
