/*
 * Builds the shop's ruby (money2) and VIP rows at Start from parallel arrays, and hooks each row's
 * button to Buy with its row index. Buy refuses a VIP purchase while a VIP is active. In
 * Development run mode it grants the item straight away; otherwise it maps the index to a product
 * and grants only from the TJIap success callback. Every grant goes through SendGifts, which adds
 * rubies or starts the VIP, then saves. Start also asks TJIap for purchases still outstanding,
 * then consumes and grants each one the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VELMENEX.DevKit;
using VELMENEX.DM;
using UnityEngine;
using UnityEngine.UI;
using GameD;
using DG.Tweening;

public class GameShopWindow : GameWindowBase<GameShopWindow>
{
    #region Ruby
    [ArrayEx]
    public Transform[] money2Items;
    [ArrayEx]
    public Transform[] money2EffectPos;
    /// <summary>
    /// Price, reward and bonus arrays are indexed in step with money2Items, so every array must be
    /// at least as long as money2Items. The same index also picks the product in Buy, which maps
    /// only indices 0 to 3.
    /// </summary>
    public int[] money2ItemPrice;
    public int[] money2ItemReward;
    public int[] money2ItemRewardEx;
    #endregion
    #region VIP
    [Header("VIP")]
    [ArrayEx]
    public Transform[] VIPItems;
    [ArrayEx]
    public Transform[] VIPEffectPos;
    /// <summary>
    /// Indexed both by VIP row position and by the saved curVIPTypeIndex; Buy and the label code
    /// map only indices 0 to 2.
    /// </summary>
    public int[] VIPDays;
    public int[] VIPItemsPrice;
    public int[] VIPItemsRewardMoney2;
    public int[] VIPItemsRewardEnergy;
    public Text vipLeftText;
    #endregion
    #region 通用

    protected override bool MainGroupManaged => true;
    /// <summary>
    /// The menu flag is set before the window switch, so the menu sees it when it opens; both
    /// directions use a right-to-left fade.
    /// </summary>
    public void BackToMenu()
    {
        GameMenuWindow.Instance.playerNotInitGame = true;
        GameWindowManager.ShowWindowManaged(GameMenuWindow.Instance, true, WindowAniType.R2LFade, WindowAniType.R2LFade);
    }
    #endregion

    /// <summary>
    /// Returns the rewards for the VIP type saved at purchase time; GameVIPGiftWindow uses it both
    /// to display and to grant the daily claim.
    /// </summary>
    internal void GetVipReward(out int ruby, out int energy)
    {
        var data = GameManager.Instance.saveData;
        ruby = VIPItemsRewardMoney2[data.curVIPTypeIndex];
        energy = VIPItemsRewardEnergy[data.curVIPTypeIndex];
    }

    void Start()
    {
        for (int i = 0; i < money2Items.Length; i++)
        {
            // Inactive children are included so a hidden RewardTextEx is still found; First throws
            // if any row lacks a Text with the expected name.
            Text[] ts = money2Items[i].GetComponentsInChildren<Text>(true);
            var rewardtextEx = ts.First((q) => { return q.name == "RewardTextEx"; });
            // A bonus of zero or less hides the bonus label instead of showing "X0".
            if (money2ItemRewardEx[i] > 0)
            {
                rewardtextEx.text = string.Format("X{0}", money2ItemRewardEx[i]);
            }
            else
            {
                rewardtextEx.enabled = false;
            }
            ts.First((q) => { return q.name == "RewardText"; }).text = string.Format("钻石X{0}", money2ItemReward[i]);
            ts.First((q) => { return q.name == "Price"; }).text = string.Format("¥{0}", money2ItemPrice[i]);

            // A C# for loop shares one variable across iterations, so without this copy every
            // button would call Buy with money2Items.Length.
            int _i = i;
            money2Items[i].GetComponentInChildren<Button>().onClick.AddListener(() =>
             {
                 Buy(true, _i);
             });
        }
        for (int i = 0; i < VIPItems.Length; i++)
        {
            Text[] ts = VIPItems[i].GetComponentsInChildren<Text>(true);
            ts.First((q) => { return q.name == "RewardTextEx"; }).text = string.Format("X{0}", VIPItemsRewardEnergy[i]);

            ts.First((q) => { return q.name == "RewardText"; }).text = string.Format("X{0}", VIPItemsRewardMoney2[i]);
            ts.First((q) => { return q.name == "Price"; }).text = string.Format("¥{0}", VIPItemsPrice[i]);
            int _i = i;
            VIPItems[i].GetComponentInChildren<Button>().onClick.AddListener(() =>
            {
                Buy(false, _i);
            });
        }

        {//每次进入游戏时判断是否有未发出的礼包请求
            // Restore pass: the 结束 callback receives the list of pending purchases, and each one
            // is consumed before its reward is granted.
            TJIap.Param p = new TJIap.Param();
            p.cbi.Add<List<TJIap.Param>>(VELMENEX.DevKit.EventType.结束, (list) =>
            {
                foreach (var item in list)
                {
                    Debug.LogError("Restore = " + item.product.id + "=" + item.product.name);
                    TJIap.Consume(item);
                    // A product name containing "Day1" goes to the day-gift window. For any other
                    // product, the type comes from the name with underscores removed and the row
                    // index from the product id; int.Parse throws on a non-numeric id.
                    if (item.product.name.Contains("Day1"))
                    {
                        GameDayGiftWindow.Instance.SendGifts();
                    }
                    else
                    {
                        var isRuby = item.product.name.Replace("_", "").Contains("ruby");
                        var index = int.Parse(item.product.id);
                        SendGifts(isRuby, index);
                    }
                }
            }
            );
            TJIap.QueryAll(p);
        }
        FreshVipInfo();
    }
    private void FreshVipInfo()
    {
        var data = GameManager.Instance.saveData;

        string text = "";
        // Any index other than 0, 1 or 2 leaves the card name empty but still shows the remaining
        // days.
        if (data.curVIPTypeIndex == 0)
        {
            text = "VIP三日卡";
        }
        else if (data.curVIPTypeIndex == 1)
        {
            text = "VIP七日卡";
        }
        else if (data.curVIPTypeIndex == 2)
        {
            text = "VIP月卡";
        }
        if (data.VIPLeftDay > 0)
        {
            vipLeftText.enabled = true;
            vipLeftText.text = string.Format("{0}剩余天数:{1}", text, data.VIPLeftDay);
        }
        else
        {
            vipLeftText.enabled = false;
        }
    }

    #region 购买
    /// <summary>
    /// 购买
    /// </summary>
    public void Buy(bool rubyElseVIP, int index)
    {
        // Only VIP purchases are blocked by remaining VIP days; ruby packs can always be bought.
        if (!rubyElseVIP)
        {
            if (SingleMono<GameManager>.Instance.saveData.VIPLeftDay > 0)
            {
                ShowInfo.Instance.Show("存在已生效的VIP");
                return;
            }
        }
        // Development mode skips payment entirely and grants the item at once.
        if (SingleMono<GameManager>.Instance.runMode == GameManager.RunMode.Development)
        {
            SendGifts(rubyElseVIP, index);
            return;
        }

        TJIap.Param p = new TJIap.Param();
        // An index outside the mapped range leaves p.product at its default value.
        if (rubyElseVIP)
        {
            if (index == 0)
                p.product = Product._ruby3;
            else if (index == 1)
                p.product = Product._ruby5;
            else if (index == 2)
                p.product = Product._ruby10;
            else if (index == 3)
                p.product = Product._ruby20;
        }
        else
        {
            if (index == 0)
                p.product = Product._vip3;
            else if (index == 1)
                p.product = Product._vip7;
            else if (index == 2)
                p.product = Product._vip30;
        }
        // The reward is granted only on the 发放奖励 event; 不发奖励 only logs.
        p.cbi.Add(VELMENEX.DevKit.EventType.发放奖励, () =>
        {
            SendGifts(rubyElseVIP, index);
        });
        p.cbi.Add(VELMENEX.DevKit.EventType.不发奖励, () =>
        {
            Debug.LogError("支付失败");
        });
        TJIap.Purchase(p);
    }
    private void SendGifts(bool rubyElseVIP, int index)
    {
        Transform effPos;
        if (!rubyElseVIP)
        {
            effPos = VIPEffectPos[index];
        }
        else
        {
            effPos = money2EffectPos[index];
        }
        var dat = GameManager.Instance.saveData;
        if (rubyElseVIP)
        {
            // The base reward plus the bonus is added; for example, 60 + 6 gives 66. Twice the
            // price sets the number of flying effects, so a price of 6 gives 12.
            var rubyAdd = money2ItemReward[index] + money2ItemRewardEx[index];
            dat.Money2AddWithEffect((ulong)rubyAdd, SaveData.MoneyEffect.FlyMoney2, new SaveData.MoneyChangePara { beginPos = effPos?.position, effectCount = money2ItemPrice[index] * 2 });
            ShowInfo.Instance.Show("获得了钻石");
        }
        else
        {
            // The end day is today's day of year plus the card's length; for example, day 100 with
            // a 7-day card gives 107. The chosen index is stored so rewards and labels can follow
            // it.
            dat.VIPEndDay = DateTime.Now.DayOfYear + VIPDays[index];
            dat.curVIPTypeIndex = index;
            FreshVipInfo();
            ShowInfo.Instance.Show("取得了VIP资格");
            GameVIPGiftWindow.Instance.Show();
        }

        // Saves after either branch, so a grant is persisted even when it came from a restored
        // purchase.
        dat.Save();
    }
    #endregion
}
