/*
 * A relive prompt with a 3-second real-time countdown. If the countdown runs out, the window
 * closes and GameFailReal follows 0.5 s later. The player can relive by watching a rewarded ad, or
 * directly in Development mode, or by spending 3 Money2. countDownPauseWaitAds holds the countdown
 * while an ad runs, and the ad callbacks clear it when the reward is not granted.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameReliveWindow : GameWindowBase<GameReliveWindow>
{
    public new ParticleSystem particleSystem;
    public Button reliveButton;
    public Button reliveButtonRuby;
    public Image reliveCountDownImg;
    private void Start()
    {
        reliveButton.onClick.AddListener(Relive);
        reliveButtonRuby.onClick.AddListener(() =>
        {
            SaveData2 sd = GameManager.Instance.saveData;
            // The balance is checked before subtracting so Money2 never goes below zero, and it is
            // saved right away.
            if (sd.Money2 < 3)
            {
                ShowInfo.Instance.Show("钻石不足");
                return;
            }
            sd.Money2 -= 3;
            sd.Save();
            RelivePlayer();
        });
    }
    public override void Show(WindowAniType? effectAni = null)
    {
        base.Show(effectAni);
        particleSystem.Play();
        countDownPauseWaitAds = false;
        StartCoroutine(CountDownProcess());
    }
    public override void Close(WindowAniType? effectAni = null)
    {
        base.Close(effectAni);
        particleSystem.Stop();
    }
    bool countDownPauseWaitAds;
    IEnumerator CountDownProcess()
    {
        float t = 3;
        while (t > 0)
        {
            // Each frame, the countdown freezes here while an ad is pending.
            while (countDownPauseWaitAds)
            {
                yield return null;
            }
            yield return null;
            // The countdown uses unscaled time, so the pause slowdown does not stretch it. At
            // t=1.5 the fill is 0.5.
            t -= Time.unscaledDeltaTime;
            reliveCountDownImg.fillAmount = t / 3f;
        }
        Close();
        yield return new WaitForSecondsRealtime(0.5f);
        GameManager.Instance.GameFailReal();
    }
    IEnumerator AdsFailProcess()
    {
        yield return new WaitForSecondsRealtime(2f);
        countDownPauseWaitAds = false;
        ShowInfo.Instance.Show("广告播放失败");
    }
    public void Relive()
    {
        // This is set before the ad starts, so the countdown stops during the ad, and in
        // Development mode too.
        countDownPauseWaitAds = true;
        if (SingleMono<GameManager>.Instance.runMode == GameD.GameManagerBase<GameManager>.RunMode.Development)
        {
            RelivePlayer();
            return;
        }
        bool adsFin = false;
        TJAds.Param adsPara = new TJAds.Param();
        adsPara.cbi.Add(TJ.DevKit.EventType.发放奖励, () =>
         {
             adsFin = true;
             RelivePlayer();
         });
        adsPara.cbi.Add(TJ.DevKit.EventType.没有广告, () =>
        {
            countDownPauseWaitAds = false;
            ShowInfo.Instance.Show("广告播放失败");
        });
        adsPara.cbi.Add(TJ.DevKit.EventType.关闭, () =>
        {
            countDownPauseWaitAds = false;
            if (adsFin == false)
            {
                countDownPauseWaitAds = false;

                ShowInfo.Instance.Show("广告播放失败");
                return;
            }
        });
        adsPara.extraAd = false;
        TJAds.ShowReward(adsPara);
    }
    void RelivePlayer()
    {
        // This stops the countdown so it cannot later call GameFailReal after the revive.
        StopAllCoroutines();
        Player.Instance.DeathReasonShowRelive();
        GameManager.Instance.leftReliveChance--;
        Close();
        // The state has to be Game before TouchDown, because TouchDown returns early in any other
        // state.
        Player.Instance.activeState = Player.ActiveState.Game;
        GamePlayingWindow.Instance.TouchDown();
        GamePlayingWindow.Instance.Buff_shield();
        Player.Instance.SimulateTouchDown();
        TJGsa.Event("ADRevive");
    }
}
