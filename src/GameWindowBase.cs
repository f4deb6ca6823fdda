using System.Collections.Generic;
using UnityEngine;

public enum WindowAniType
{
    None,
    L2RFade,
    R2LFade,
}

public interface IGameWindow
{
    void Show(WindowAniType? effectAni = null);
    void Close(WindowAniType? effectAni = null);
}

/// <summary>
/// A window hides by disabling its own Canvas; the GameObject stays active, so its coroutines go on
/// after Close.
/// </summary>
public abstract class GameWindowBase<T> : SingleMono<T>, IGameWindow where T : GameWindowBase<T>
{
    Canvas canvas;

    public bool logicOpenState { get; private set; }

    /// <summary>
    /// Main-group windows replace each other through GameWindowManager.
    /// </summary>
    protected virtual bool MainGroupManaged => true;

    protected override bool Awake()
    {
        if (!base.Awake())
            return false;
        canvas = GetComponent<Canvas>();
        canvas.enabled = false;
        return true;
    }

    public virtual void Show(WindowAniType? effectAni = null)
    {
        canvas.enabled = true;
        logicOpenState = true;
        if (MainGroupManaged)
            GameWindowManager.Opened(this);
        PlayAni(effectAni);
    }

    public virtual void Close(WindowAniType? effectAni = null)
    {
        canvas.enabled = false;
        logicOpenState = false;
        GameWindowManager.Closed(this);
        PlayAni(effectAni);
    }

    /// <summary>
    /// Plays the animator state named after the effect, when the window has an animator.
    /// </summary>
    void PlayAni(WindowAniType? effectAni)
    {
        if (effectAni == null || effectAni == WindowAniType.None)
            return;
        var ani = GetComponent<Animator>();
        if (ani != null)
            ani.Play(effectAni.Value.ToString());
    }
}

public static class GameWindowManager
{
    static readonly List<IGameWindow> openMainWindows = new List<IGameWindow>();

    internal static void Opened(IGameWindow window)
    {
        if (!openMainWindows.Contains(window))
            openMainWindows.Add(window);
    }

    internal static void Closed(IGameWindow window)
    {
        openMainWindows.Remove(window);
    }

    /// <summary>
    /// Closes the other open main-group windows, then shows this one.
    /// </summary>
    public static void ShowWindowManaged(IGameWindow window, bool closeOthers, WindowAniType? showAni = null, WindowAniType? closeAni = null)
    {
        // Windows of a scene that is gone are dropped.
        openMainWindows.RemoveAll(w => (w as Object) == null);
        if (closeOthers)
        {
            foreach (var w in openMainWindows.ToArray())
            {
                if (w != window)
                    w.Close(closeAni);
            }
        }
        window.Show(showAni);
    }
}
