/*
 * Plays the scene as a user through passes, gifts, purchases, VIP, settings, tutorials, button
 * visibility, the menu preview and the UDP listener. Here Until steps in 0.5 s slices, and
 * PlayLevel gives the ship enough damage, holds the touch, clicks play and waits up to 120 s for a
 * win. Purchase and ad outcomes are set through TJIap.purchaseAnswer and TJAds.rewardAnswer before
 * the clicks they decide. The last tests rebuild the host with Engine.Reset and Host.Build, either
 * to change settings before the first frame or to run the whole program on scripted console input.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using BelviNia.TJAndroid.TJMiniAd;
using UnityEngine;
using Xunit;
using Paid = VELMENEX.DevKit.EventType;

/// <summary>Passes, rewards, the shop, VIP, settings, tutorials and the listener, played through the scene as a user would.</summary>
public class RewardShopAndSettingTests : SceneTest
{
    /// <summary>Runs the game in half-second steps until the condition holds or the time is up.</summary>
    static bool Until(Func<bool> done, float seconds)
    {
        // The condition is checked before each step and once more at the end; 6 s allow 12 steps.
        for (float t = 0; t < seconds && !done(); t += 0.5f)
        {
            Wait(0.5f);
        }
        return done();
    }

    /// <summary>A strong ship (or the save's own) plays one level with the finger held down, up to the finish screen.</summary>
    static void PlayLevel(bool strong = true)
    {
        // Math.Max keeps a stronger level already in the save, so a test that sets 60 beforehand
        // keeps 60.
        if (strong)
            Save.dLv_fireDamage = Math.Max(Save.dLv_fireDamage, 30);
        Save.newPlayerHelpFin = true;
        Input.SetTouch(new Vector2(360, 260));
        Assert.True(Click("ClickPlay"));
        // On timeout the message lists where the live viruses still are.
        Assert.True(Until(() => Shown("FinishTitle") != null, 120), "level not over; viruses left at "
            + string.Join(" ", Creater.Instance.virusesLive.Select(v => $"({v.transform.position.x:0.#}, {v.transform.position.y:0.#})")));
        Assert.Equal("闯关成功", Shown("FinishTitle"));
    }

    [Fact]
    public void PassesGoBackToMenuThroughRatingPromptAndEveryFifthARandomGift()
    {
        // The rating prompt comes after level 7. Five levels in a row: a fast, strong gun keeps the
        // ship alive through them.
        Save.curLevel = 7;
        Save.dLv_fireSpeed = 30;
        Save.dLv_fireDamage = 60;
        PlayLevel();
        // Level 8 comes up with the rating prompt; Mark sets marked and asks to open the store
        // page.
        Assert.True(Click("ToMenu"));
        Wait(1);
        Assert.Equal("8", Shown("LevelCur"));
        Assert.NotNull(Shown("MarkInfo"));
        Assert.True(Click("Mark"));
        Assert.True(Save.marked);
        Assert.Contains("[RateApp] open store page: unknown", Log);

        // Passes two to four give no gift.
        for (int pass = 2; pass <= 4; pass++)
        {
            PlayLevel();
            Assert.True(Click("ToMenu"));
            Wait(1);
            Assert.Null(Shown("GiftMultiple"));
            Assert.NotNull(Shown("LevelCur"));
        }
        PlayLevel();
        // Coins are read before going to the menu, because the gift adds the level's coins again
        // times the shown multiple, whose first character is dropped before parsing; with a
        // multiple of 3 the result is money + 3 × moneyCurCurLevel.
        var money = Save.Money;
        Assert.True(Click("ToMenu"));
        Wait(0.5f);
        ulong times = ulong.Parse(Shown("GiftMultiple").Substring(1));
        Wait(2);
        Assert.Equal(money + GameManager.Instance.moneyCurCurLevel * times, Save.Money);
        // Five passes from level 7 reach level 12, and the gift closes without a click.
        Assert.True(Until(() => Shown("GiftMultiple") == null && Shown("LevelCur") == "12", 6));
    }

    [Fact]
    public void TheRatingPromptsDayReachesTheSaveFileWhenTheProgramEnds()
    {
        Save.curLevel = 8;
        Save.dLv_fireSpeed = 30;
        Save.dLv_fireDamage = 60;
        Save.newPlayerHelpFin = true;
        Save.Save();
        Engine.Reset();
        // Scripted console lines: touch, play, wait 90 s, back to the menu, print the screen, then
        // press Escape to end the program.
        Console.SetIn(new StringReader("touch 360 260\nclick ClickPlay\nwait 90\nclick ToMenu\nwait 1\nscreen\nkey Escape\n"));
        Program.Main(new string[0]);
        Assert.Contains("MarkInfo: ", Log);
        // The file read anew.
        PlayerPrefs.filePath = PlayerPrefs.filePath;
        // markDay must hold today's day of the year.
        Assert.Equal(DateTime.Now.DayOfYear, PlayerPrefs.GetInt("markDay"));
    }

    [Fact]
    public void ShopGivesGemsOnlyForPaidPurchasesAndRestoresPendingOnesAtStart()
    {
        var gems = Save.Money2;
        Assert.True(Click("ToGameShop"));
        // With no purchase answer set, _ruby3 is refused and no gems come.
        Assert.True(Click("BuyRuby0"));
        Assert.Contains("[TJIap] purchase _ruby3: 不发奖励", Log);
        Assert.Equal(gems, Save.Money2);

        TJIap.purchaseAnswer = Paid.发放奖励;
        // A rewarded purchase of _ruby3 gives 30 gems.
        Assert.True(Click("BuyRuby0"));
        Assert.Equal(gems + 30, Save.Money2);
        Assert.Equal("获得了钻石", Shown("Info"));

        // A pending _ruby5 purchase is granted at the next start for 55 gems and removed from the
        // list.
        TJIap.pending.Add(new TJIap.Param { product = VELMENEX.DM.Product._ruby5 });
        Start();
        Assert.Equal(gems + 30 + 55, Save.Money2);
        Assert.Empty(TJIap.pending);
    }

    [Fact]
    public void VipClaimsItsDailyGiftOncePerDay()
    {
        // An end day three days ahead shows 3 days left; claiming gives 5 gems and 20 energy and
        // hides the claim text.
        Save.VIPEndDay = DateTime.Now.DayOfYear + 3;
        var gems = Save.Money2;
        var energy = Save.Energy;
        Assert.True(Click("ToVIPWindow"));
        Assert.Equal("VIP三日卡剩余天数:3", Shown("VIPLeftDays"));
        Assert.Equal("领取", Shown("ClaimVIPText"));
        Assert.True(Click("ClaimVIP"));
        Assert.Equal(gems + 5, Save.Money2);
        Assert.Equal(energy + 20, Save.Energy);
        Assert.Null(Shown("ClaimVIPText"));

        // After a restart on the same day the gift shows as claimed, and a second claim is
        // refused.
        Start();
        Assert.True(Click("ToVIPWindow"));
        Assert.Equal("已领取", Shown("ClaimVIPText"));
        Assert.True(Click("ClaimVIP"));
        Assert.Equal("今日已领取", Shown("Info"));
        Assert.Equal(gems + 5, Save.Money2);
    }

    [Fact]
    public void DayGiftOffersAfterAFailAtLevelTenAndGivesGemsAndEnergyWhenPaid()
    {
        Save.curLevel = 10;
        // Leaving a level just after it starts ends as a fail, and at level 10 going back to the
        // menu then offers the day gift.
        Assert.True(Click("ClickPlay"));
        Wait(1);
        Assert.True(Click("ToMenu"));
        Assert.True(Until(() => Shown("FinishTitle") == "闯关失败", 10));
        Assert.True(Click("ToMenu"));
        Wait(1);
        Assert.NotNull(Shown("DayGiftInfo"));

        TJIap.purchaseAnswer = Paid.发放奖励;
        var gems = Save.Money2;
        var energy = Save.Energy;
        // The paid _Day1 gift gives 60 gems and 50 energy, then the offer closes.
        Assert.True(Click("Buy"));
        Assert.Contains("[TJIap] purchase _Day1: 发放奖励", Log);
        Assert.Equal(gems + 60, Save.Money2);
        Assert.Equal(energy + 50, Save.Energy);
        Assert.Null(Shown("DayGiftInfo"));
    }

    [Fact]
    public void WatchedAdGivesGemsAndHidesTheBuyButtonForItsCooldown()
    {
        var gems = Save.Money2;
        Assert.True(Click("OpenBuyMoney2Window"));
        TJAds.rewardAnswer = TJ.DevKit.EventType.发放奖励;
        // A rewarded ad gives 5 gems and closes the window; the open button is still hidden at 19
        // s and is back by 21 s.
        Assert.True(Click("WatchAd"));
        Assert.Equal(gems + 5, Save.Money2);
        Assert.Null(Shown("BuyMoney2Info"));
        Assert.False(Click("OpenBuyMoney2Window"));
        Wait(19);
        Assert.False(Click("OpenBuyMoney2Window"));
        Wait(2);
        Assert.True(Click("OpenBuyMoney2Window"));
    }

    [Fact]
    public void SettingsAreSavedAndVirusDeathsVibrateOnlyWithShakeOn()
    {
        Assert.True(Click("ShowSetting"));
        // One click each turns shake and sound off and stops the music; a level passed afterwards
        // logs no vibration.
        Assert.True(Click("Shake"));
        Assert.True(Click("Voice"));
        Assert.False(GameManager.Instance.audioSourceBgm.isPlaying);
        Assert.True(Click("CloseSetting"));
        PlayLevel();
        Assert.DoesNotContain("[Vibrator]", Log);

        // After a restart both stay off; turning shake back on makes virus deaths vibrate for 20
        // ms.
        Start();
        Assert.False(Save.ShakeOn);
        Assert.False(Save.VoiceOn);
        Assert.True(Click("ShowSetting"));
        Assert.True(Click("Shake"));
        Assert.True(Save.ShakeOn);
        PlayLevel();
        Assert.Contains("[Vibrator] vibrate 20 ms", Log);
    }

    [Fact]
    public void TheUpgradeTutorialAfterTheFirstPassThenTheNewWeaponsOnceUnlockedPaidFromTheLevelsCoins()
    {
        // A new player's ship and coins.
        PlayLevel(strong: false);
        Assert.True(Click("ToMenu"));
        Wait(1);
        Assert.Equal("点击这里升级火力", Shown("HelpInfo"));
        // Three tutorial steps upgrade fire speed and damage once each, both reaching level 2, and
        // the weapon tutorial is not shown yet.
        for (int i = 0; i < 3; i++)
        {
            Assert.True(Click("HelpStep"));
            Wait(0.2f);
        }
        Assert.Null(Shown("HelpInfo"));
        Assert.Equal((2, 2), (Save.dLv_fireSpeed, Save.dLv_fireDamage));
        Assert.Null(Shown("HelpInfo3"));

        // Level 2's pass reaches the unlock level of the tutorial's weapon, the second one.
        PlayLevel(strong: false);
        Assert.True(Click("ToMenu"));
        Wait(1);
        Assert.Equal("点击这里更换武器", Shown("HelpInfo3"));
        // Four steps choose weapon entry 1 and raise both of its parameters to level 2.
        for (int i = 0; i < 4; i++)
        {
            Assert.True(Click("HelpStep3"));
            Wait(0.2f);
        }
        Assert.Null(Shown("HelpInfo3"));
        Assert.Equal(GameConfigWeapon2.Instance.devStars[1].weaponName, Save.curSelectWeapon2);
        var weapon = Save.dlv_secondWeaponPara.Single(q => q.weaponName == Save.curSelectWeapon2);
        Assert.Equal((2, 2), (weapon.paraLvA, weapon.paraLvB));
    }

    [Fact]
    public void AdPayAndInternalToolVisibilityPromoIconAndBackKeyQuits()
    {
        // The test-pass and ad buttons start hidden; with free ads and a ready promo icon, the ad
        // button shows after a second, opens the icon's url, and is hidden again in the shop.
        Assert.False(Click("TestPassLevel"));
        Assert.False(Click("AdsClick"));
        TJAds.freeAd = true;
        TJMain.Instance.readyIcon = new TJDataItem { url = "promo://next-game" };
        Wait(1);
        Assert.True(Click("AdsClick"));
        Assert.Contains("[TJMain] open promo://next-game", Log);
        Assert.True(Click("ToGameShop"));
        Assert.False(Click("AdsClick"));

        Engine.Reset();
        Host.Build();
        // Changed after Build and before the first Step, so the menu starts with the pay buttons
        // hidden.
        GameManager.Instance.gamePayOn = false;
        GameManager.Instance.adsButtonHideMode = GameManager.AdsButtonHideMode.AlwaysHide;
        Host.Step();
        Assert.False(Click("ToGameShop"));
        Assert.False(Click("OpenBuyMoney2Window"));
        Assert.NotNull(Shown("LevelCur"));

        // Escape asks the engine to quit.
        Input.SetKey(KeyCode.Escape, true);
        Host.Step();
        Assert.True(Engine.quitRequested);
    }

    [Fact]
    public void MenuPreviewShootsDecorationsShuffleAndClicksSound()
    {
        var menu = GameMenuWindow.Instance.transform;
        Wait(1);
        // The preview ship's first bullets are gone after 2 s (Unity's == null is true for
        // destroyed objects), while new ones keep coming, 1 to 6 at a time.
        var bullets = menu.Find("ShipPreview").GetComponentsInChildren<Bullet_ani>();
        Assert.NotEmpty(bullets);
        Wait(2);
        Assert.True(bullets[0] == null);
        Assert.InRange(menu.Find("ShipPreview").GetComponentsInChildren<Bullet_ani>().Length, 1, 6);

        var decos = new[] { "Deco0", "Deco1", "Deco2" }.Select(n => menu.Find("Decorations/" + n)).ToArray();
        var start = decos.Select(d => d.position).ToArray();
        // At least one decoration moves more than 0.01 within 5 s.
        Assert.True(Until(() => decos.Where((d, i) => Vector2.Distance(d.position, start[i]) > 0.01f).Any(), 5));

        // oneShotClip is a private field of AudioSource, read by reflection to see which clip was
        // last played as a one-shot.
        var oneShot = typeof(AudioSource).GetField("oneShotClip", BindingFlags.NonPublic | BindingFlags.Instance);
        var source = GameManager.Instance.audioSource;
        Assert.Null(oneShot.GetValue(source));
        Assert.True(Click("ShowSetting"));
        Assert.Equal("click", ((AudioClip)oneShot.GetValue(source)).name);
        Assert.True(Click("TabFire"));
        Wait(0.1f);
        // Cleared before the upgrade click, so the check proves that this click plays the sound
        // itself; ?. turns a missing clip into a failed equality instead of an exception.
        oneShot.SetValue(source, null);
        Assert.True(Click("DevFireSpeed"));
        Assert.Equal("click", ((AudioClip)oneShot.GetValue(source))?.name);
    }

    [Fact]
    public async Task UdpListenerLogsAReceivedBroadcast()
    {
        Engine.Reset();
        // Build(true) starts the host with the listener; if RunFor does not finish within 2 s, the
        // assert fails and prints the log.
        Host.Build(true);
        // Frames go on while no datagram has come.
        var frames = Task.Run(() => Host.RunFor(0.1f));
        Assert.True(await Task.WhenAny(frames, Task.Delay(2000)) == frames, Log);
        Assert.Contains("Waiting for broadcast", Log);
        using (var udp = new UdpClient())
        {
            var data = Encoding.ASCII.GetBytes("hello ship");
            // The datagram goes to port 11000 on the loopback address.
            udp.Send(data, data.Length, "127.0.0.1", 11000);
        }
        // Steps the host up to 50 times, 20 ms apart, about 1 s in all, until the message is
        // logged.
        for (int i = 0; i < 50 && !Log.Contains(" hello ship"); i++)
        {
            await Task.Delay(20);
            Host.Step();
        }
        Assert.Contains("Received broadcast from 127.0.0.1:", Log);
        Assert.Contains(" hello ship", Log);
    }
}
