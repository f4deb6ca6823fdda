// Stand-in for the Unity engine (UnityEngine): Transform (hierarchy, local and world placement) and Space. Not the real engine.
using System.Collections.Generic;

namespace UnityEngine;

/// <summary>
/// Keeps each transform's local position, rotation and scale, with a parent link and a child list;
/// world position and rotation are built on each read by walking up the parents, and SetParent
/// moves the transform between child lists and can put back the saved world placement.
/// </summary>
public enum Space
{
    World,
    Self,
}

public class Transform : Component
{
    internal Transform parentTransform;
    internal readonly List<Transform> children = new List<Transform>();
    internal Quaternion localRotation = Quaternion.identity;

    public Vector3 localPosition { get; set; }
    public Vector3 localScale { get; set; } = Vector3.one;

    public Transform parent => parentTransform;

    public Vector3 position
    {
        get { return parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition); }
        set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
    }

    public Quaternion rotation
    {
        get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
        set { localRotation = parentTransform == null ? value : Inverse(parentTransform.rotation) * value; }
    }

    /// <summary>Product of the local scales up the hierarchy (rotation ignored).</summary>
    internal Vector3 lossyScale => parentTransform == null ? localScale : Multiply(parentTransform.lossyScale, localScale);

    internal Vector3 TransformPoint(Vector3 p)
    {
        var v = localPosition + localRotation * Multiply(localScale, p);
        return parentTransform == null ? v : parentTransform.TransformPoint(v);
    }

    internal Vector3 InverseTransformPoint(Vector3 world)
    {
        var v = parentTransform == null ? world : parentTransform.InverseTransformPoint(world);
        return Divide(Inverse(localRotation) * (v - localPosition), localScale);
    }

    /// <summary>worldPositionStays keeps the world placement, else the local one. May (de)activate the object.</summary>
    public void SetParent(Transform newParent, bool worldPositionStays = true)
    {
        if (ReferenceEquals(newParent, parentTransform))
            return;
        bool wasActive = gameObject.activeInHierarchy;
        var pos = position;
        var rot = rotation;
        var scale = lossyScale;
        parentTransform?.children.Remove(this);
        parentTransform = newParent;
        newParent?.children.Add(this);
        if (worldPositionStays)
        {
            position = pos;
            rotation = rot;
            localScale = newParent == null ? scale : Divide(scale, newParent.lossyScale);
        }
        Engine.HierarchyChanged(gameObject, wasActive);
    }

    /// <summary>A child by name, or a descendant by a path such as "Head/Eye".</summary>
    public Transform Find(string path)
    {
        var t = this;
        foreach (var part in path.Split('/'))
        {
            t = t.children.Find(c => c.name == part);
            if (t == null)
                return null;
        }
        return t;
    }

    /// <summary>In Self space the move is turned by the rotation.</summary>
    public void Translate(Vector3 translation, Space relativeTo = Space.Self)
    {
        position += relativeTo == Space.Self ? rotation * translation : translation;
    }

    public void Rotate(Vector3 eulers)
    {
        localRotation = localRotation * Quaternion.Euler(eulers);
    }

    static Quaternion Inverse(Quaternion q)
    {
        return new Quaternion(-q.x, -q.y, -q.z, q.w);
    }

    static Vector3 Multiply(Vector3 a, Vector3 b)
    {
        return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
    }

    static Vector3 Divide(Vector3 a, Vector3 b)
    {
        return new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);
    }
}
