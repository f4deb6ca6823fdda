/*
 * The central game controller. It holds the save data, opens the menu, regenerates energy on a
 * real-time countdown, plays sound effects with per-clip cooldowns, and tracks the money of the
 * current level. Start hooks the voice setting, loads the time-money claim time and starts the
 * energy coroutine. A level runs GameBegin, then either GamePass or GameFail. GameFail opens the
 * relive window while a revive is left, otherwise it runs GameFailReal. Both outcomes end in
 * GameEnd. GameEnd reads gameFin, which GamePass and GameFailReal set first, to choose the
 * analytics event.
 */
using GameD;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static GameD.SaveData;

public class GameManager : GameManagerBase<GameManager>
{
    public SaveData2 saveData;
    protected override SaveData SaveData => saveData;
    public DateTime lastClaimTimeMoney;
    [ContextMenu("FreshTimeMoneyClaimTimeFromSave")]
    public void FreshTimeMoneyClaimTimeFromSave()
    {
        // An empty stored value means no claim yet, so now becomes the claim time and is saved as
        // text. Otherwise the text is parsed back with DateTime.Parse under the current culture,
        // matching the format ToString wrote.
        if (string.IsNullOrEmpty(saveData.lastClaimTimeMoney))
        {
            lastClaimTimeMoney = DateTime.Now;
            saveData.lastClaimTimeMoney = DateTime.Now.ToString();
        }
        else
        {
            lastClaimTimeMoney = DateTime.Parse(saveData.lastClaimTimeMoney);
        }
    }
    public override void Start()
    {
        base.Start();
        GameWindowManager.ShowWindowManaged(
                  GameMenuWindow.Instance, true, default, WindowAniType.None);
        saveData.VoiceChange += SaveData_VoiceChange;
        saveData.VoiceOn = saveData.VoiceOn;
        FreshTimeMoneyClaimTimeFromSave();
        StartCoroutine(EnergyBeat());
    }
    internal ulong TimeMoneyCur;

    IEnumerator EnergyBeat()
    {
        // Offline settlement runs three frames after Start. A null lastOnlineTime skips it.
        yield return null;
        yield return null;
        yield return null;
        //登陆结算
        if (lastOnlineTime != null)
        {
            var offlineTime = DateTime.Now - lastOnlineTime.Value;
            // Offline minutes times minuteRecover become energy, so 50 minutes at 0.2 gives 10. A
            // negative span, which happens when the clock is earlier than the stored time, grants
            // 1000 instead.
            var recoverEnergy = (float)offlineTime.TotalMinutes * GameConfig.Instance.minuteRecover;
            if (recoverEnergy < 0)
                recoverEnergy = 1000;
            saveData.Energy += recoverEnergy;
        }
        while (true)
        {
            // Each pass waits one full countdown, then adds one energy and saves. The loop runs as
            // long as this object's coroutines run.
            yield return StartCoroutine(TickCountDown());
            
            saveData.Energy += 1;
            saveData.Save();
        }
    }
IEnumerator TickCountDown()
    {
        // Splits the interval into whole minutes and seconds. At 0.2 the interval is 5 minutes,
        // giving 5:00. At 0.3 it is 3.333 minutes, giving 3 minutes and 19 seconds, because
        // 0.333×60 = 19.99 is truncated.
        var time = 1 / GameConfig.Instance.minuteRecover;
        int minCount = (int)time;
        int secCount = (int)((time % 1) * 60);

        var all = new TimeSpan(0, minCount, secCount);
        var reduce = new TimeSpan(0, 0, 1);
        while (all.TotalSeconds > 0)
        {
            // The next-energy timer label shows only while energy is at least one below the cap.
            // The countdown itself keeps running either way.
            GameMenuWindow.Instance.energyNextText.enabled= saveData.Energy<= GameConfig.Instance.MaxEnergy-1;
            // Real-time waits keep the countdown going whatever Time.timeScale is.
            yield return new WaitForSecondsRealtime(1);
            all -= reduce;
            GameMenuWindow.Instance.energyNextText.text = all.ToString(@"mm\:ss");
        }
    }
    protected override bool Awake()
    {
        if (!base.Awake())
            return false;

        return true;
    }

    public AudioSource audioSource;
    public AudioSource audioSourceBgm;
    public Dictionary<AudioClip, float> audioPlayCdDic=new Dictionary<AudioClip, float>();
    public void PlayAudioClipOneShot(AudioClip clip, float volume)
    {
        if (clip == null)
        {
            return;
        }
        if (saveData.VoiceOn)
        {
            // Cooldown check with cdTime 0.5: a play at 3.0 s stores 3.0, a call at 3.2 is
            // skipped, and a call at 3.6 plays. The first entry stores 0, so calls in the first
            // cdTime seconds of play are also skipped.
            var voiceCd = GameConfig.Instance.Voice_cdSet.FirstOrDefault(q => q.clip == clip);
            if (voiceCd != null)
            {

                if (!audioPlayCdDic.ContainsKey(voiceCd.clip))
                {
                    audioPlayCdDic[voiceCd.clip] = 0;
                }
                if (Time.time - audioPlayCdDic[voiceCd.clip] < voiceCd.cdTime)
                {
                    return;
                }
                audioPlayCdDic[voiceCd.clip] = Time.time;
            }

            audioSource.PlayOneShot(clip, volume);
        }
    }
    private void SaveData_VoiceChange()
    {
        // Background music follows the same VoiceOn flag as the sound effects.
        if (saveData.VoiceOn)
        {
            audioSourceBgm.Play();
        }
        else
        {
            audioSourceBgm.Stop();
        }
    }

    #region Money

    public event Action<ulong, MoneyEffect, MoneyChangePara> levelMoneyChange;
    public ulong moneyTotalCurLevel;
    public ulong moneyCurCurLevel;
    public void LevelMoneyAddWithEffect(ulong v, MoneyEffect effect = MoneyEffect.Default, MoneyChangePara paras = null)
    {
        this.moneyCurCurLevel += v;
        // Listeners always get a MoneyChangePara, a new one when the caller passes none.
        levelMoneyChange?.Invoke(v, effect, paras != null ? paras : new MoneyChangePara());
    }

    #endregion
    #region level

    internal int toolItemDropLeft=0;
    internal bool? gameFin;
    public void GameBegin()
    {
        TJGsa.Event("GameStart");
        TJGsa.LevelStart(new TJGsa.Param { id = "level" + GameManager.Instance.saveData.curLevel });

        // Each level starts with one revive and the configured cap on tool-item drops.
        leftReliveChance = 1;
        //最大掉落=从配置表里得到
        toolItemDropLeft= GameConfig.Instance.toolItem_maxLevelDrop;
        GameWindowManager.ShowWindowManaged(GamePlayingWindow.Instance, true);
        Player.Instance.LevelBegin();
        Creater.Instance.LevelBegin();
        GamePlayingWindow.Instance.FreshLevelInfo();
        GamePlayingWindow.Instance.FreshLevelProcess(1);

        var cur = GameManager.Instance.saveData;
        // The level money total is the level row's coinDropCount times the coin value at the
        // current upgrade, so 20 drops at value 5 gives 100. Both curLevel and dLv_coinValue must
        // be at least 1, because rows are read at index minus one.
        var virusCount = GameConfig.Instance.levelDataSet[cur.curLevel-1].coinDropCount;
        var coinPre = GameConfig.Instance.developDataSet[cur.dLv_coinValue-1].coinValue ;
        moneyTotalCurLevel = (ulong)virusCount * coinPre;
        moneyCurCurLevel = 0;
    }
    
    public void GameEnd()
    {
        // Resets Time.timeScale to 1, whatever it was during play.
        Time.timeScale = 1;
        Player.Instance.LevelEnd();
        saveData.Save();
        // gameFin must be set before this call, because .Value throws on null. GamePass has
        // already incremented curLevel, so the finished level's id uses curLevel-1.
        if (gameFin.Value)
        {
            gamePassCount++;
            TJGsa.LevelFinish(new TJGsa.Param { id = "level" + (GameManager.Instance.saveData.curLevel-1) });
        }
        else
        {
            gameFailCount++;
            TJGsa.LevelFail(new TJGsa.Param { id = "level" + GameManager.Instance.saveData.curLevel });
        }
    }
    internal Vector2Int RandomGiftProcess=new Vector2Int(0,5);
    internal int leftReliveChance = 1;
    public void GameFail()
    {
        StartCoroutine(GameFailProcess());
    }
    IEnumerator GameFailProcess()
    {
        GamePlayingWindow.Instance.pauseMask.enabled = false;
        yield return StartCoroutine(  Player.Instance.DeathReasonShow());
        // With a revive left, the relive window takes over and this flow stops. Otherwise the real
        // failure runs straight away.
        if (leftReliveChance > 0)
        {
            GameReliveWindow.Instance.Show();
            yield break;
        }   

        GameFailReal();
        yield break;
    }
    public void GameFailReal()
    {
        StartCoroutine(GameFailRealProcess());
    }
    IEnumerator GameFailRealProcess()
    {
        yield return StartCoroutine(Player.Instance.DeathReasonShowDeathProcess());
        yield return new WaitForSecondsRealtime(1);
        // Lowers the difficulty offset, and the property setter clamps the result to the
        // configured range.
        saveData.HardLvOffsetHP -=GameConfig.Instance.HardLevelOffset_failReduce;
        gameFin = false;
        GameWindowManager.ShowWindowManaged(GameFinishWindow.Instance, true);
        GameEnd();
        yield break;
    }
    public void GamePass()
    {
        gameFin = true;
        // The setter clamps to HardLevelOffset_Range. Any result under 1 is then raised to 1,
        // again through the clamping setter.
        saveData.HardLvOffsetHP += GameConfig.Instance.HardLevelOffset_passLevelAdd;
        if (saveData.HardLvOffsetHP < 1)
        {
            saveData.HardLvOffsetHP = 1;
        }
        // The level advances and is saved before GameEnd, which saves again and reports analytics
        // for curLevel-1.
        GameManager.Instance.saveData.curLevel++;
        GameManager.Instance.saveData.Save();
        GameEnd();
         StartCoroutine(GamePassProcess());

    }
    IEnumerator GamePassProcess()
    {
        // The finish window opens after 0.7 s of real time, unaffected by timeScale.
        yield return new WaitForSecondsRealtime(0.7f);
        GameWindowManager.ShowWindowManaged(GameFinishWindow.Instance, true);

    }
    public void ToMenu()
    {
        GameWindowManager.ShowWindowManaged(GameMenuWindow.Instance, true);
        // The rating prompt is skipped once marked. Otherwise it appears after level 7, at most
        // once per day of the year, and only when MarkOn is set. The day is stored before the
        // window opens half a second later.
        if (saveData.marked)
            return;
        if (saveData.curLevel > 7 &&  CheckNewDay()
            && GameManager.Instance.MarkOn)
        {
            PlayerPrefs.SetInt("markDay", DateTime.Now.DayOfYear);
            GameMarkWindow.Instance.Invoke("Show",0.5f);
        }
    }
    public bool CheckNewDay()
    {
        
        // Compares only the day-of-year number. A missing key (-1) or any stored day other than
        // today's counts as a new day.
        if (PlayerPrefs.GetInt("markDay", -1) == -1)
            return true;

        if (PlayerPrefs.GetInt("markDay", -1) == DateTime.Now.DayOfYear)
        {            
            return false;
        }
        return true;
    }
    #endregion
    internal int gameFailCount;
    internal int gamePassCount;
}
