using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Values keyed by their owner; an owner may hold several entries.
/// </summary>
public class MultiNumberValue
{
    readonly List<KeyValuePair<object, float>> values;

    public MultiNumberValue()
    {
        values = new List<KeyValuePair<object, float>>();
    }

    public MultiNumberValue(int capacity)
    {
        values = new List<KeyValuePair<object, float>>(capacity);
    }

    /// <summary>
    /// Adds an entry even when the key has one already.
    /// </summary>
    public void Add(object key, float v)
    {
        values.Add(new KeyValuePair<object, float>(key, v));
    }

    /// <summary>
    /// Sets the key's one value, replacing its entries.
    /// </summary>
    public float this[object key]
    {
        set
        {
            Remove(key);
            Add(key, value);
        }
    }

    public void Remove(object key)
    {
        values.RemoveAll(q => q.Key == key);
    }

    public int Count => values.Count;

    /// <summary>
    /// Callers check Count first; an empty set throws.
    /// </summary>
    public float MaxValue => values.Max(q => q.Value);

    public float TotalValueMultiply
    {
        get
        {
            float r = 1;
            foreach (var v in values)
            {
                r *= v.Value;
            }
            return r;
        }
    }
}

/// <summary>
/// The state is defaultState while nothing is in the set and the opposite otherwise; onChange runs
/// when it changes.
/// </summary>
public class MultiControlSet<T>
{
    readonly HashSet<T> items = new HashSet<T>();
    readonly bool defaultState;
    readonly Action<bool> onChange;

    public MultiControlSet(bool defaultState, Action<bool> onChange)
    {
        this.defaultState = defaultState;
        this.onChange = onChange;
    }

    bool State => items.Count == 0 ? defaultState : !defaultState;

    public void Add(T item)
    {
        var old = State;
        items.Add(item);
        if (old != State)
            onChange?.Invoke(State);
    }

    public void Remove(T item)
    {
        var old = State;
        items.Remove(item);
        if (old != State)
            onChange?.Invoke(State);
    }
}
