// Stand-in for the Unity engine (UnityEngine): coroutines and what they can wait on. Not the real engine.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public class YieldInstruction
{
}

public sealed class WaitForSeconds : YieldInstruction
{
    internal readonly float seconds;

    public WaitForSeconds(float seconds)
    {
        this.seconds = seconds;
    }
}

/// <summary>Waits in unscaled time, so it runs on while Time.timeScale is 0.</summary>
public sealed class WaitForSecondsRealtime : YieldInstruction
{
    internal readonly float seconds;

    public WaitForSecondsRealtime(float seconds)
    {
        this.seconds = seconds;
    }
}

/// <summary>A stack of enumerators (a yielded IEnumerator runs nested) and what the top one waits on.</summary>
public sealed class Coroutine : YieldInstruction
{
    internal readonly MonoBehaviour owner;
    readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
    /// <summary>Ended, failed or stopped.</summary>
    internal bool finished;
    object waitingOn;
    int waitFrame;
    float until;

    internal Coroutine(MonoBehaviour owner, IEnumerator routine)
    {
        this.owner = owner;
        stack.Push(routine);
    }

    /// <summary>Never in the frame it yielded; null waits one frame, the others their time or coroutine.</summary>
    internal bool Ready()
    {
        if (Time.frameCount <= waitFrame)
            return false;
        if (waitingOn is WaitForSeconds)
            return Time.time + 1e-5f >= until;
        if (waitingOn is WaitForSecondsRealtime)
            return Time.unscaledTime + 1e-5f >= until;
        return !(waitingOn is Coroutine inner) || inner.finished;
    }

    /// <summary>Runs to the next yield that waits, or the end; coroutines waiting on this one then go on at once.</summary>
    internal void Run()
    {
        while (!finished)
        {
            var top = stack.Peek();
            try
            {
                if (!top.MoveNext())
                {
                    stack.Pop();
                    finished |= stack.Count == 0;
                    continue;
                }
            }
            catch (Exception e)
            {
                finished = true;
                Engine.LogException(e);
                return;
            }
            if (finished)
                return;
            if (top.Current is IEnumerator nested)
            {
                stack.Push(nested);
                continue;
            }
            waitingOn = top.Current;
            waitFrame = Time.frameCount;
            if (waitingOn is WaitForSeconds w)
                until = Time.time + w.seconds;
            else if (waitingOn is WaitForSecondsRealtime r)
                until = Time.unscaledTime + r.seconds;
            return;
        }
        if (stack.Count == 0)
        {
            foreach (var c in Engine.coroutines.ToArray())
            {
                if (!c.finished && c.waitingOn == this)
                    c.Run();
            }
        }
    }
}
