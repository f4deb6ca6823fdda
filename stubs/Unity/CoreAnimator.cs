// Stand-in for the Unity engine (UnityEngine): Animator reduced to timed states that send animation events and set children active. Not the real engine.
using System.Collections.Generic;

namespace UnityEngine;

/// <summary>At time (seconds into the state) functionName is called on the object's scripts.</summary>
public class AnimationEvent
{
    public float time;
    public string functionName;
}

/// <summary>A key of a clip's IsActive curve: at time the child at path (below the animator) is set active or not.</summary>
public class ActiveKey : AnimationEvent
{
    public string path;
    public bool active;
}

/// <summary>Plays the states the host declared, one per layer; nothing plays before Play or SetTrigger.</summary>
public class Animator : Behaviour
{
    class State
    {
        public string name;
        public int layer;
        public float length;
        public bool loop;
        public AnimationEvent[] events;
    }

    class Layer
    {
        public State state;
        public float time;
        public bool finished;
        /// <summary>Counts Play calls: an event that plays another state ends the old one's events.</summary>
        public int plays;
    }

    readonly List<State> states = new List<State>();
    readonly List<Layer> layers = new List<Layer>();

    public float speed = 1f;

    /// <summary>Host: a looping state sends its events on every loop, another one stops at its end.</summary>
    public void AddState(string name, int layer, float length, bool loop, params AnimationEvent[] events)
    {
        var sorted = new List<AnimationEvent>(events);
        sorted.Sort((a, b) => a.time.CompareTo(b.time));
        states.Add(new State { name = name, layer = layer, length = length, loop = loop, events = sorted.ToArray() });
        while (layers.Count <= layer)
            layers.Add(new Layer());
    }

    /// <summary>Plays the state on its layer from the start, unless it is playing already; unknown names are ignored.</summary>
    public void Play(string stateName)
    {
        Begin(states.Find(s => s.name == stateName));
    }

    public void Play(string stateName, int layer)
    {
        Begin(states.Find(s => s.name == stateName && s.layer == layer));
    }

    public void SetTrigger(string name)
    {
        Play(name);
    }

    void Begin(State state)
    {
        var layer = state == null ? null : layers[state.layer];
        if (layer != null && (layer.state != state || layer.finished))
        {
            layer.state = state;
            layer.time = 0;
            layer.finished = false;
            layer.plays++;
        }
    }

    internal void CopyStates(Animator original)
    {
        states.AddRange(original.states);
        original.layers.ForEach(l => layers.Add(new Layer()));
        speed = original.speed;
    }

    /// <summary>Each layer moves on by deltaTime * speed and sends the events in [from, to), or up to and
    /// including the end when the state ends or loops.</summary>
    internal void Advance(float deltaTime)
    {
        float step = deltaTime * speed;
        if (step <= 0)
            return;
        foreach (var layer in layers)
        {
            var state = layer.state;
            int plays = layer.plays;
            float from = layer.time, left = step;
            bool stop = state == null || layer.finished;
            while (!stop)
            {
                float to = from + left;
                bool atEnd = to >= state.length;
                layer.time = atEnd ? state.length : to;
                layer.finished = atEnd && (!state.loop || state.length <= 0);
                foreach (var e in state.events)
                {
                    if (!stop && e.time >= from && (e.time < layer.time || (atEnd && e.time <= layer.time)))
                    {
                        if (e is ActiveKey key)
                            transform.Find(key.path).gameObject.SetActive(key.active);
                        else if (!Engine.SendToObject(gameObject, e.functionName, null))
                            Debug.LogError("AnimationEvent '" + e.functionName + "' on state '" + state.name + "' has no receiver!");
                        stop = layer.plays != plays || !isActiveAndEnabled;
                    }
                }
                stop |= !atEnd || layer.finished;
                if (!stop)
                {
                    left = to - state.length;
                    from = layer.time = 0;
                }
            }
        }
    }
}
