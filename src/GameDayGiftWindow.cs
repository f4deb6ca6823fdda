/*
 * Sells a gift of rewardMoney2 gems and rewardEnergy energy. Buy runs SendGifts at once in
 * Development run mode; otherwise it starts a TJIap purchase of Product._Day1, whose 发放奖励 callback
 * runs SendGifts. SendGifts credits both amounts, saves and closes the window.
 */
using GameD;
using UnityEngine;
using VELMENEX.DM;

/// <summary>
/// A paid gift of gems and energy, bought like the shop's items.
/// </summary>
public class GameDayGiftWindow : GameWindowBase<GameDayGiftWindow>
{
    public int rewardMoney2, rewardEnergy;

    protected override bool MainGroupManaged => false;

    public void Buy()
    {
        if (SingleMono<GameManager>.Instance.runMode == GameManager.RunMode.Development)
        {
            SendGifts();
            return;
        }
        TJIap.Param p = new TJIap.Param();
        p.product = Product._Day1;
        p.cbi.Add(VELMENEX.DevKit.EventType.发放奖励, () =>
        {
            SendGifts();
        });
        p.cbi.Add(VELMENEX.DevKit.EventType.不发奖励, () =>
        {
            // A failed payment only logs an error; the window stays open and nothing is granted.
            Debug.LogError("支付失败");
        });
        TJIap.Purchase(p);
    }

    public void SendGifts()
    {
        var sd = GameManager.Instance.saveData;
        sd.Money2AddWithEffect((ulong)rewardMoney2, SaveData.MoneyEffect.FlyMoney2, new SaveData.MoneyChangePara { effectCount = rewardMoney2 });
        // Energy is credited with FlyMoney2, the same effect the gems use.
        sd.EnergyAddWithEffect((ulong)rewardEnergy, SaveData.MoneyEffect.FlyMoney2, new SaveData.MoneyChangePara { effectCount = rewardEnergy });
        sd.Save();
        Close();
    }
}
