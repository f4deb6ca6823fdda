// Stand-in for the Unity engine (UnityEngine): 2D physics reduced to box overlap and the collision messages. Not the real engine.
using System;
using System.Collections.Generic;

namespace UnityEngine;

/// <summary>An axis-aligned box, size times |lossyScale|, centred on the object's world position.</summary>
public class BoxCollider2D : Behaviour
{
    public Vector2 size = Vector2.one;

    /// <summary>The object of the Rigidbody2D on this object or above it, else this object.</summary>
    internal GameObject body
    {
        get
        {
            for (var t = transform; t != null; t = t.parent)
            {
                if (t.GetComponent<Rigidbody2D>() != null)
                    return t.gameObject;
            }
            return gameObject;
        }
    }
}

/// <summary>A body: the colliders on it and below it are its parts; their collisions are its collisions too.</summary>
public class Rigidbody2D : Behaviour
{
}

public class Collision2D
{
    internal Collision2D(GameObject other)
    {
        gameObject = other;
    }

    public GameObject gameObject { get; }
}

/// <summary>The project's layer collision matrix: all layers collide unless ignored.</summary>
public static class Physics2D
{
    static readonly HashSet<(int, int)> ignored = new HashSet<(int, int)>();

    public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
    {
        var key = (Math.Min(layer1, layer2), Math.Max(layer1, layer2));
        if (ignore)
            ignored.Add(key);
        else
            ignored.Remove(key);
    }

    internal static bool Collide(GameObject a, GameObject b)
    {
        return !ignored.Contains((Math.Min(a.layer, b.layer), Math.Max(a.layer, b.layer)));
    }
}

/// <summary>Overlapping pairs of active enabled colliders of different bodies whose objects' layers collide: both
/// colliders' objects and bodies get OnCollisionEnter2D, then OnCollisionStay2D each frame, and OnCollisionExit2D when
/// they part; the Collision2D names the other body.</summary>
static class Physics2DWorld
{
    internal static Dictionary<(int, int), (BoxCollider2D, BoxCollider2D)> contacts = new Dictionary<(int, int), (BoxCollider2D, BoxCollider2D)>();

    internal static void Step()
    {
        var live = new List<BoxCollider2D>();
        foreach (var b in Engine.behaviours)
        {
            if (b is BoxCollider2D box && box.isActiveAndEnabled)
                live.Add(box);
        }
        var bodies = live.ConvertAll(box => box.body);
        var now = new Dictionary<(int, int), (BoxCollider2D, BoxCollider2D)>();
        for (int i = 0; i < live.Count; i++)
        {
            for (int j = i + 1; j < live.Count; j++)
            {
                if (!ReferenceEquals(bodies[i], bodies[j]) && Physics2D.Collide(live[i].gameObject, live[j].gameObject) && Overlap(live[i], live[j]))
                    now[(live[i].id, live[j].id)] = (live[i], live[j]);
            }
        }
        foreach (var pair in contacts)
        {
            if (!now.ContainsKey(pair.Key))
                Deliver(pair.Value, "OnCollisionExit2D");
        }
        var before = contacts;
        contacts = now;
        foreach (var pair in now)
            Deliver(pair.Value, before.ContainsKey(pair.Key) ? "OnCollisionStay2D" : "OnCollisionEnter2D");
    }

    static void Deliver((BoxCollider2D a, BoxCollider2D b) pair, string message)
    {
        Deliver(pair.a, pair.b.body, message);
        Deliver(pair.b, pair.a.body, message);
    }

    static void Deliver(BoxCollider2D collider, GameObject other, string message)
    {
        Engine.SendToObject(collider.gameObject, message, new Collision2D(other));
        if (!ReferenceEquals(collider.body, collider.gameObject))
            Engine.SendToObject(collider.body, message, new Collision2D(other));
    }

    static bool Overlap(BoxCollider2D a, BoxCollider2D b)
    {
        Vector3 pa = a.transform.position, pb = b.transform.position, sa = a.transform.lossyScale, sb = b.transform.lossyScale;
        return Math.Abs(pa.x - pb.x) < (Math.Abs(a.size.x * sa.x) + Math.Abs(b.size.x * sb.x)) / 2
            && Math.Abs(pa.y - pb.y) < (Math.Abs(a.size.y * sa.y) + Math.Abs(b.size.y * sb.y)) / 2;
    }
}
