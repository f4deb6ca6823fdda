using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine stand-in has one world, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the game as the console host does: a fresh save file, the stand-ins' default
/// answers, the scene built and one frame run. Console output (the log) is kept in Log.
/// </summary>
public abstract class SceneTest : IDisposable
{
    readonly string prefs = Path.Combine(Path.GetTempPath(), "scene-test-" + Guid.NewGuid() + ".json");
    readonly StringWriter log = new StringWriter();
    readonly TextWriter stdout = Console.Out;

    protected SceneTest()
    {
        Engine.Reset();
        PlayerPrefs.filePath = prefs;
        TJAds.rewardAnswer = TJ.DevKit.EventType.没有广告;
        TJIap.purchaseAnswer = VELMENEX.DevKit.EventType.不发奖励;
        TJIap.pending.Clear();
        TJAds.freeAd = false;
        TJAds.tags.Clear();
        BelviNia.TJAndroid.TJMiniAd.TJApp.channel = "";
        BelviNia.TJAndroid.TJMiniAd.TJMain.Instance.readyIcon = null;
        Console.SetOut(log);
        Start();
    }

    /// <summary>
    /// Builds the scene anew on the same save file, like a second start of the program.
    /// </summary>
    protected static void Start()
    {
        Engine.Reset();
        Host.Build();
        Host.Step();
    }

    protected string Log => log.ToString();

    protected static SaveData2 Save => GameManager.Instance.saveData;

    protected static bool Click(string name) => Host.Click(name);

    protected static void Wait(float seconds) => Host.RunFor(seconds);

    protected static List<string> Screen => Host.Screen();

    /// <summary>
    /// The visible text of that name, or null when none is shown.
    /// </summary>
    protected static string Shown(string name)
    {
        return Screen.Where(l => l.StartsWith(name + ": ")).Select(l => l.Substring(name.Length + 2)).FirstOrDefault();
    }

    public void Dispose()
    {
        Console.SetOut(stdout);
        Engine.Reset();
        File.Delete(prefs);
    }
}
