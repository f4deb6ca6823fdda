/*
 * Shows the VIP daily-reward window and handles claiming. Show refreshes the reward amounts, the
 * remaining days and the button label. Claim sends the player to the shop when no VIP days remain,
 * and refuses a second claim on the same day of year. Otherwise it records the day, grants the
 * ruby and energy amounts from GameShopWindow.GetVipReward with flying effects, saves, refreshes
 * and closes.
 */
using DG.Tweening;
using System;
using GameD;
using UnityEngine;
using UnityEngine.UI;

public class GameVIPGiftWindow : GameWindowBase<GameVIPGiftWindow>
{
    public Text RubyText;
    public Text EnergyText;
    public Text ClaimText;
    public Text vipLeftText;
    public Button ClaimButton;

    public Transform rubyEffectPos;
    public Transform energyEffectPos;

    public override void Show(WindowAniType? effectAni = default)
    {
        // Runs the base show first, then refreshes, so the labels reflect the current save each
        // time the window opens.
        base.Show(effectAni);
        FreshInfo();
    }
    private void FreshInfo()
    {
        var data = GameManager.Instance.saveData;
        int day = DateTime.Now.DayOfYear;
        // The claim state is compared by day of year alone.
        if (data.VIPClaimLastDay == day)
        {
            ClaimText.text = "已领取";
        }
        else
        {
            ClaimText.text = "领取";
        }
        {
            int ruby, energy;
            GameShopWindow.Instance.GetVipReward(out ruby, out energy);
            RubyText.text = string.Format("X{0}", ruby);
            EnergyText.text = string.Format("X{0}", energy);
        }

        string text = "";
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
        // With no VIP days left, the claim label is replaced by 购买VIP, which matches Claim's
        // redirect to the shop.
        if (data.VIPLeftDay > 0)
        {
            vipLeftText.enabled = true;
            vipLeftText.text = string.Format("{0}剩余天数:{1}", text, data.VIPLeftDay);
        }
        else
        {
            vipLeftText.enabled = false;
            ClaimText.text = "购买VIP";
        }
    }

    void Start()
    {
        ClaimButton.onClick.AddListener(Claim);
    }
    private void Claim()
    {
        var data = GameManager.Instance.saveData;
        // Without an active VIP, the button opens the shop instead of granting anything.
        if (data.VIPLeftDay <= 0)
        {
            Close();
            GameWindowManager.ShowWindowManaged(GameShopWindow.Instance, true, null, null);
            return;
        }
        int day = DateTime.Now.DayOfYear;
        if (data.VIPClaimLastDay == day)
        {
            ShowInfo.Instance.Show("今日已领取");
            return;
        }
        // The claim day is recorded before granting and saved with the rewards, so reopening the
        // window the same day shows it as claimed.
        data.VIPClaimLastDay = day;
        {
            int ruby, energy;
            GameShopWindow.Instance.GetVipReward(out ruby, out energy);
            data.Money2AddWithEffect((ulong)ruby, SaveData.MoneyEffect.FlyMoney2, new SaveData.MoneyChangePara { beginPos = rubyEffectPos?.position });
            // Energy uses the same FlyMoney2 effect type as rubies, starting from its own
            // position.
            data.EnergyAddWithEffect((ulong)energy, SaveData.MoneyEffect.FlyMoney2, new SaveData.MoneyChangePara { beginPos = energyEffectPos?.position });
        }
        data.Save();
        FreshInfo();
        Close();
    }
}
