/*
 * Reward-claim dialog with a normal and a 3X button; the caller must fill claimNormal and claim3X
 * before either button is pressed, and each granted claim runs its callback and closes the window.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class GameAdsClaimWindow : GameWindowBase<GameAdsClaimWindow>
{
    public Action claimNormal;
    public Action claim3X;
    
    public Button claimButton;
    public Button claimButton3X;
    protected override bool MainGroupManaged => false;

    void Start()
    {
        claimButton.onClick.AddListener(Claim);
        claimButton3X.onClick.AddListener(Claim3X);
    }

    public void Claim()
    {
        claimNormal();
        Close();
    }

    public void Claim3X()
    {
        // Development mode grants 3X without an ad. Otherwise a rewarded ad runs, and only the
        // first registered outcome grants and closes; the other two show a message and leave the
        // window open.
        if (SingleMono<GameManager>.Instance.runMode == GameManager.RunMode.Development)
        {
            claim3X();
            Close();
        }
        else
        {
            var p = new TJAds.Param();
            p.cbi.Add(TJ.DevKit.EventType.发放奖励, () =>
            {
                claim3X();
                Close();
            });
            p.cbi.Add(TJ.DevKit.EventType.不发奖励, () =>
            {
                ShowInfo.Instance.Show("广告播放失败");
            });
            p.cbi.Add(TJ.DevKit.EventType.没有广告, () =>
            {
                ShowInfo.Instance.Show("广告播放失败");
            });
            p.extraAd = false;
            TJAds.ShowReward(p);
        }
    }
}
