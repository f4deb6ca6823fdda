/*
 * Pays rewardMoney2 gems through a rewarded ad. In Development run mode WatchAd calls Reward at
 * once. Otherwise it hands TJAds.ShowReward a callback table in which only 发放奖励 leads to Reward.
 * Reward credits the gems, saves, closes the window and then calls the menu's
 * OpenBuyMoney2WindowInCd.
 */
using GameD;

/// <summary>
/// Gems for a rewarded ad; the menu's buy button then hides for its cooldown.
/// </summary>
public class GameBuyMoney2Window : GameWindowBase<GameBuyMoney2Window>
{
    public int rewardMoney2 = 5;

    protected override bool MainGroupManaged => false;

    public void WatchAd()
    {
        if (SingleMono<GameManager>.Instance.runMode == GameManager.RunMode.Development)
        {
            Reward();
            return;
        }
        var p = new TJAds.Param();
        p.cbi.Add(TJ.DevKit.EventType.发放奖励, Reward);
        p.cbi.Add(TJ.DevKit.EventType.不发奖励, () =>
        {
            // When no reward is given or there is no ad, the window stays open and no gems are
            // credited.
            ShowInfo.Instance.Show("广告播放失败");
        });
        p.cbi.Add(TJ.DevKit.EventType.没有广告, () =>
        {
            ShowInfo.Instance.Show("广告播放失败");
        });
        p.extraAd = false;
        TJAds.ShowReward(p);
    }

    void Reward()
    {
        var sd = GameManager.Instance.saveData;
        sd.Money2AddWithEffect((ulong)rewardMoney2, SaveData.MoneyEffect.FlyMoney2, new SaveData.MoneyChangePara { effectCount = rewardMoney2 });
        sd.Save();
        Close();
        GameMenuWindow.Instance.OpenBuyMoney2WindowInCd();
    }
}
