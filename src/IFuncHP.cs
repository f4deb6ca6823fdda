using System;

public interface IFuncHP
{
    void Damage(ulong v);
    void Recover(ulong v);
    float CurHp { get; }
}

/// <summary>
/// A game function attached to a virus.
/// </summary>
public interface IGameFuncExecute
{
}

/// <summary>
/// Marks an array field for the editor's array drawer.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class ArrayExAttribute : Attribute
{
}
