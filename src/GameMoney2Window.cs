/*
 * Trades gems for coins or energy; nothing changes unless the whole slider amount can be paid.
 */
using GameD;

public partial class GameMoney2Window<T>
{
    /// <summary>
    /// Spends slider.value gems for the coins or energy FreshInfo shows.
    /// </summary>
    public void Yes()
    {
        var sd = GameManager.Instance.saveData;
        // The cast drops any fraction, so a slider at 2.7 spends 2 gems.
        var n = (ulong)slider.value;
        if (sd.Money2 < n)
        {
            ShowInfo.Instance.Show("钻石不足");
            return;
        }
        sd.Money2 -= n;
        var para = new SaveData.MoneyChangePara { beginPos = effectBeginPos?.position, effectCount = 10 };
        if (transMoneyElseEnergy)
        {
            // dLv_coinValue counts from 1, so level 1 reads developDataSet[0]; 2 gems at coinValue
            // 3 give 2 × 500 × 3 = 3000 coins.
            var coinValue = GameConfig.Instance.developDataSet[sd.dLv_coinValue - 1].coinValue;
            sd.MoneyAddWithEffect(n * 500 * coinValue, SaveData.MoneyEffect.FlyMoney, para);
        }
        else
        {
            sd.EnergyAddWithEffect(5 * n, SaveData.MoneyEffect.FlyMoney, para);
        }
        sd.Save();
        Close();
    }
}
