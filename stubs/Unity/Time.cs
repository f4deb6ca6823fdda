// Stand-in for the Unity engine (UnityEngine): Time (advanced by Engine.Step) and Application. Not the real engine.
namespace UnityEngine;

public static class Time
{
    public static float time { get; internal set; }
    public static float deltaTime { get; internal set; }
    public static float unscaledDeltaTime { get; internal set; }
    public static float timeScale { get; set; } = 1f;
    internal static float unscaledTime;
    internal static int frameCount;
}

public static class Application
{
    /// <summary>Asks the host to end its frame loop (Engine.quitRequested).</summary>
    public static void Quit()
    {
        Engine.quitRequested = true;
    }
}
