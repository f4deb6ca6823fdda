// Stand-in for the Unity engine (UnityEngine): the hierarchy copy behind Object.Instantiate. Not the real engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine;

/// <summary>New component instances (field initialisers run), serialized fields copied, references into the
/// cloned hierarchy pointed at the clones.</summary>
static class Cloner
{
    const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    /// <summary>Under a parent the local placement is kept, else the world one. An active clone wakes here.</summary>
    internal static Object Clone(Object original, Transform parent)
    {
        var root = original as GameObject ?? (original as Component)?.gameObject;
        // Unity's Instantiate also copies other objects such as ScriptableObjects; this stub
        // throws for them.
        if (root == null)
            throw new ArgumentException("Instantiate copies GameObjects and components only.", nameof(original));
        var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
        var pairs = new List<(Component, Component)>();
        var clone = CloneTree(root, map, pairs);
        clone.name = root.name + "(Clone)";
        foreach (var (from, to) in pairs)
        {
            if (from is Behaviour b)
                ((Behaviour)to).enabledFlag = b.enabledFlag;
            if (from is Animator animator)
                ((Animator)to).CopyStates(animator);
            CopyFields(from, to, map, 0);
        }
        if (parent != null)
        {
            clone.transform.parentTransform = parent;
            parent.children.Add(clone.transform);
        }
        else
        {
            clone.transform.localPosition = root.transform.position;
            clone.transform.localRotation = root.transform.rotation;
        }
        if (clone.activeInHierarchy)
            Engine.Activate(clone);
        return map[original];
    }

    static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
    {
        var go = new GameObject(source.name) { tag = source.tag, layer = source.layer, selfActive = source.selfActive };
        map[source] = go;
        map[source.transform] = go.transform;
        go.transform.localPosition = source.transform.localPosition;
        go.transform.localRotation = source.transform.localRotation;
        go.transform.localScale = source.transform.localScale;
        foreach (var c in source.components)
        {
            if (c is Transform)
                continue;
            var copy = (Component)Activator.CreateInstance(c.GetType(), true);
            go.Attach(copy);
            map[c] = copy;
            pairs.Add((c, copy));
        }
        foreach (var child in source.transform.children)
        {
            var childCopy = CloneTree(child.gameObject, map, pairs).transform;
            childCopy.parentTransform = go.transform;
            go.transform.children.Add(childCopy);
        }
        return go;
    }

    static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
    {
        for (var t = from.GetType(); t != typeof(object) && t != typeof(ValueType) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
        {
            foreach (var f in t.GetFields(Fields))
            {
                if (IsSerializedField(f) && IsSerializableType(f.FieldType))
                    f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
            }
        }
    }

    /// <summary>Public or [SerializeField], not static, readonly or [NonSerialized]. The stand-in's own engine classes
    /// keep their state (native in Unity) in fields of any visibility, so all of theirs count; the core ones none.</summary>
    static bool IsSerializedField(FieldInfo f)
    {
        if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false))
            return false;
        var t = f.DeclaringType;
        if (t.Assembly == typeof(Object).Assembly)
            return t != typeof(MonoBehaviour) && t != typeof(Animator) && t != typeof(Transform);
        return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
    }

    /// <summary>Primitives, enums, strings, engine objects, Unity structs, the game's [Serializable] classes and
    /// structs, and one-dimensional arrays and List&lt;T&gt; of those. Not delegates, UnityEvents or System types.</summary>
    static bool IsSerializableType(Type t)
    {
        if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
            return true;
        if (t.IsArray)
            return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && IsSerializableType(t.GetElementType());
        if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            return IsSerializableType(t.GetGenericArguments()[0]);
        var ns = t.Namespace ?? "";
        if (typeof(Delegate).IsAssignableFrom(t) || ns.StartsWith("System") || ns == "UnityEngine.Events")
            return false;
        return (t.IsValueType && ns == "UnityEngine") || (!t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false));
    }

    static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
    {
        var t = value?.GetType();
        if (value is Object o)
            return map.TryGetValue(o, out var mapped) ? mapped : o;
        // A null serializable class, array or list field stays null on the clone in this stub,
        // whereas Unity's serializer gives the clone an empty or default instance.
        if (value == null || t.IsPrimitive || t.IsEnum || value is string || (t.IsValueType && t.Namespace == "UnityEngine"))
            return value;
        if (value is Array array)
        {
            var copy = Array.CreateInstance(t.GetElementType(), array.Length);
            for (int i = 0; i < array.Length; i++)
                copy.SetValue(CopyValue(array.GetValue(i), map, depth), i);
            return copy;
        }
        if (value is IList items)
        {
            var list = (IList)Activator.CreateInstance(t);
            foreach (var item in items)
                list.Add(CopyValue(item, map, depth));
            return list;
        }
        if (depth >= 10)
            return null;
        var result = t.IsValueType || t.GetConstructor(Fields & ~BindingFlags.DeclaredOnly, Type.EmptyTypes) != null
            ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
        CopyFields(value, result, map, depth + 1);
        return result;
    }
}
