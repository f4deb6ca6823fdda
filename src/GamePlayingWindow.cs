/*
 * The main in-game HUD. It handles level progress, a timed info banner, a one-time help screen and
 * a touch-driven pause. Lifting the finger starts PauseProcess, which fades in a mask and lowers
 * Time.timeScale over half a real second. Touching down stops that fade, restores a timeScale of 1
 * and hides the mask. Close does the same cleanup. The speed and size environments are shared with
 * the buff methods.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class GamePlayingWindow : GameWindowBase<GamePlayingWindow>
{
    public Slider sliderLevelLeft;//水果剩余进度
    public Text textLevelLeft;//水果剩余进度

    [ArrayEx]
    public Text[] textsLevelInfo;
    [ArrayEx]
    public Image[] headsLevelInfo;

    [Space]
    public Image pauseMask;
    public Color pauseMaskMax;
    public float pauseTimeMin=0.2f;

    /// <summary>
    /// The help screen and several buffs register factors here under their own object keys and
    /// remove them when done.
    /// </summary>
    public MultiNumberValue virusSpeedEnv = new MultiNumberValue(5);

    public MultiNumberValue virusSizeEnv = new MultiNumberValue(5);

    public GameObject newPlayerHelp;

    [Header("GameInfo")]
    public Animator gameInfoAni;
    public Text gameInfoText;

    public AIPlayer aiPrefab;
    internal AIPlayer aiIns;
    public void ToMenu()
    {
        GameManager.Instance.GameFailReal();
    }
    public override void Show(WindowAniType? effectAni = null)
    {
        base.Show(effectAni);
        pauseMask.enabled = false;
        // The help coroutine exits at once when the save says it has already been shown.
        StartCoroutine(ShowNewPlayerHelp());
    }
    public override void Close(WindowAniType? effectAni = null)
    {
        base.Close(effectAni);
        if (PauseProcess_ins != null)
        {
            StopCoroutine(PauseProcess_ins);
        }
        // Resetting timeScale here keeps a pending pause slowdown from lasting past the window.
        Player.Instance.OnTouchUp();
        Time.timeScale = 1;
    }
    public void FreshLevelProcess(float percent)
    {
        sliderLevelLeft.value = percent;
        // For example, a percent of 0.456 gives 45.6, which the "0" format turns into "46%".
        textLevelLeft.text = "剩余水果" + ((percent * 100).ToString("0")) + "%";
    }
    public void FreshLevelInfo()
    {
        GameMenuWindow.Instance.FreshLevelInfoC(textsLevelInfo, headsLevelInfo);
    }
    public void TestPassLevel()
    {
        Time.timeScale = 1;
        SaveData2 sd = GameManager.Instance.saveData;
        // For example, 20 dropped coins with a coinValue of 50 adds 1000 to Money before GamePass
        // runs.
        int count = GameConfig.Instance.levelDataSet[sd.curLevel - 1].coinDropCount;

        ulong devVal = GameConfig.Instance.developDataSet[sd.dLv_coinValue - 1].coinValue;
        ulong money = (ulong)count * devVal;
        sd.Money += money;
        ShowInfo.Instance.Show("当前关卡取得金币" + NumberT.NumberToShort(money, "0.0"));
        GameManager.Instance.GamePass();
    }
    #region GameInfo
    [ContextMenu("Test")]
    public void Test()
    {
        ShowGameInfo("AA",3);
    }
    public void ShowGameInfo(string info,float during)
    {
        StartCoroutine(GameInfoProcess(info, during));
    }
    IEnumerator GameInfoProcess(string info, float during)
    {
        gameInfoText.text = info;
        gameInfoAni.SetTrigger("toProcess");
        yield return new WaitForSeconds(during);
        gameInfoAni.SetTrigger("toNull");
    }
    #endregion

    public IEnumerator ShowNewPlayerHelp()
    {
        SaveData2 sd = GameManager.Instance.saveData;
        if (sd.newPlayerHelpFin)
        {
            yield break;
        }
        yield return new WaitForSecondsRealtime(2f);
        // The flag is saved as done before the help appears, so the help shows once even if it is
        // never closed.
        sd.newPlayerHelpFin = true;
        Player.Instance.OnTouchUp();
        // While this flag is set, TouchDown and TouchUp ignore input until CloseNewPlayerHelp
        // clears it.
        newPlayerHelpProcessing = true;
        // Registers a speed factor of 0 for viruses under the newPlayerHelp key, which
        // CloseNewPlayerHelp removes.
        virusSpeedEnv.Add(newPlayerHelp, 0);
        newPlayerHelp.gameObject.SetActive(true);
    }

    public void CloseNewPlayerHelp()
    {
        newPlayerHelp.gameObject.SetActive(false);
        Time.timeScale = 1;
        newPlayerHelpProcessing = false;
        virusSpeedEnv.Remove(newPlayerHelp);
    }
    bool newPlayerHelpProcessing;

    Coroutine PauseProcess_ins;
    public void TouchDown()
    {
        if (newPlayerHelpProcessing)
        {
            return;
        }
        if(Player.Instance.activeState!=Player.ActiveState.Game)
        {
            return;
        }
        if (PauseProcess_ins != null)
        {
            StopCoroutine(PauseProcess_ins);
        }
        Player.Instance.OnTouchDown();
        Time.timeScale = 1;
        pauseMask.enabled = false;

    }
    public void TouchUp()
    {
        if (newPlayerHelpProcessing)
        {
            return;
        }
        if (Player.Instance.activeState != Player.ActiveState.Game)
        {
            return;
        }
        // This also refuses to pause once game logic has stopped.
        if(logicOpenState==false)
        {
            return;
        }
        // While the mask is on, further lifts are ignored, and only TouchDown turns the mask off.
        if (pauseMask.enabled == true)
        {
            return;
        }
        if (PauseProcess_ins != null)
        {
            StopCoroutine(PauseProcess_ins);
        }
        Player.Instance.OnTouchUp();
        PauseProcess_ins = StartCoroutine(PauseProcess());
    }
    IEnumerator PauseProcess()
    {
        pauseMask.enabled = true;
        float during = 0.5f;
        float t = 0;
        float aBegin = 0;
        while (t < during)
        {
            // This uses unscaled time, so the fade is not slowed by the timeScale it lowers. At
            // t=0.25 s, timeScale = Lerp(1, 0.2, 0.5) = 0.6 with the default pauseTimeMin. Lerp
            // clamps, so the last step lands exactly on pauseTimeMin.
            t += Time.unscaledDeltaTime;
            yield return null;
            Color c = pauseMask.color;
            c.a = Mathf.Lerp(aBegin, pauseMaskMax.a, t / during);
            pauseMask.color = c;
            Time.timeScale = Mathf.Lerp(1, pauseTimeMin, t / during);
        }
    }
}
