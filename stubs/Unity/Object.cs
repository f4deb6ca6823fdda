// Stand-in for the Unity engine (UnityEngine): the Object base class (null once destroyed, Destroy, Instantiate). Not the real engine.
using System.Runtime.CompilerServices;

namespace UnityEngine;

public class Object
{
    /// <summary>Set when the object is really destroyed (at frame end); from then on it equals null.</summary>
    internal bool destroyed;

    public virtual string name { get; set; }

    static bool IsNull(Object o)
    {
        return ReferenceEquals(o, null) || o.destroyed;
    }

    public static bool operator ==(Object a, Object b)
    {
        return IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
    }

    public static bool operator !=(Object a, Object b)
    {
        return !(a == b);
    }

    public static implicit operator bool(Object o)
    {
        return !IsNull(o);
    }

    public override bool Equals(object other)
    {
        return other == null ? destroyed : other is Object o && this == o;
    }

    public override int GetHashCode()
    {
        return RuntimeHelpers.GetHashCode(this);
    }

    /// <summary>Takes effect at the end of the frame.</summary>
    public static void Destroy(Object obj)
    {
        Destroy(obj, 0f);
    }

    /// <summary>Takes effect at the end of the first frame at least t scaled seconds from now.</summary>
    public static void Destroy(Object obj, float t)
    {
        if (!IsNull(obj))
            Engine.pendingDestroys.Add((obj, Time.time + t));
    }

    public static T Instantiate<T>(T original) where T : Object
    {
        return (T)Cloner.Clone(original, null);
    }

    /// <summary>The clone keeps the original's local position, rotation and scale under the parent.</summary>
    public static T Instantiate<T>(T original, Transform parent) where T : Object
    {
        return (T)Cloner.Clone(original, parent);
    }
}
