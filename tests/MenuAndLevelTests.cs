/*
 * Drives the whole game scene through touches, clicks and waits to check the menu's energy,
 * upgrades, weapons, offline income and exchanges, and the level's help, tool buffs, relive and
 * finish. PlayScene holds the shared moves: Until steps the game in 0.1 s slices, Play starts a
 * level with the touch already held, and RunIntoVirus steers the ship by moving the touch point.
 * Tests read results through Shown, Save, Log and the game's singletons. They often save and then
 * call Start, which runs the game's start again over the stored save, so that stored values are
 * checked as well as live ones.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;
using Ad = TJ.DevKit.EventType;

/// <summary>
/// What a player does in a level: hold the finger down, play, run the ship into a virus.
/// </summary>
public abstract class PlayScene : SceneTest
{
    /// <summary>
    /// Touch point in screen pixels where the finger rests at first; RunIntoVirus moves on from it
    /// by the ship's offset to a virus.
    /// </summary>
    protected static readonly Vector2 Finger = new Vector2(360, 300);

    /// <summary>Runs the game in short steps until the condition holds or the time is up.</summary>
    protected static bool Until(Func<bool> done, float seconds)
    {
        // The condition is checked before every step and once more after the loop, so a condition
        // met on the last step still counts; seconds 3 allows up to 30 steps of 0.1 s.
        for (float t = 0; t < seconds && !done(); t += 0.1f)
        {
            Wait(0.1f);
        }
        return done();
    }

    /// <summary>Starts the current level with the finger on the screen, the first-level help already seen.</summary>
    protected static void Play()
    {
        // Marking the first-level help as seen keeps it from appearing and holding the viruses
        // still; the touch is set before the click, so it is already down when the level begins.
        Save.newPlayerHelpFin = true;
        Input.SetTouch(Finger);
        Assert.True(Click("ClickPlay"));
    }

    /// <summary>
    /// Drags the ship onto the lowest virus and off it again (a new touch each time) until the ship is hit.
    /// One world unit is 64 pixels (orthographic size 10 on 1280 pixels).
    /// </summary>
    protected static bool RunIntoVirus(float seconds)
    {
        // The touch point is kept and moved by offsets, because each step steers by the ship's
        // remaining distance to the target, not to a fixed pixel.
        var finger = Finger;
        Input.SetTouch(finger);
        bool onto = true;
        // Each 0.25 s step flips between aiming at the virus and aiming 3 units below it, so the
        // ship keeps moving and meets the virus again.
        for (float t = 0; t < seconds; t += 0.25f, onto = !onto)
        {
            // Any state other than Game means the ship was hit, so the run ends early with
            // success.
            if (Player.Instance.activeState != Player.ActiveState.Game)
            {
                return true;
            }
            // Only viruses below y 8 count, and the lowest is chosen; q && drops destroyed ones
            // through Unity's object truth test.
            var v = Creater.Instance.virusesLive.Where(q => q && q.transform.position.y < 8).OrderBy(q => q.transform.position.y).FirstOrDefault();
            if (v != null)
            {
                var target = v.transform.position + (onto ? Vector3.zero : new Vector3(0, -3, 0));
                // The world offset times 64 pixels per unit: a virus 2 units above and 1 unit
                // right of the ship moves the touch by (64, 128).
                finger += (Vector2)(target - Player.Instance.transform.position) * 64;
                Input.SetTouch(finger);
            }
            Wait(0.25f);
        }
        // A hit that lands during the last wait is still reported.
        return Player.Instance.activeState != Player.ActiveState.Game;
    }
}

/// <summary>The menu's upgrades, exchanges and claims, and the play of a level, through the scene as a user plays them.</summary>
public class MenuAndLevelTests : PlayScene
{
    [Fact]
    public void StartShowsTheMenuSavesAndCountsTheLoginStreak()
    {
        // A fresh start shows level 1, stores the save under SaveData and counts the first login
        // as day 1.
        Assert.Equal("1", Shown("LevelCur"));
        Assert.Contains("[TJSDK] setup", Log);
        Assert.True(PlayerPrefs.HasKey("SaveData"));
        Assert.Equal(1, Save.ContiueLoginDay);

        // The streak compares days of the year, so on January 1st yesterday does not count.
        if (DateTime.Now.DayOfYear > 1)
        {
            // A login yesterday raises the streak to 2; a second start on the same day leaves it
            // at 2.
            Save.lastLoginTime = DateTime.Now.AddDays(-1).ToString();
            Save.Save();
            Start();
            Assert.Equal(2, Save.ContiueLoginDay);
            Start();
            Assert.Equal(2, Save.ContiueLoginDay);
        }

        // A gap of three days drops the streak back to 1.
        Save.lastLoginTime = DateTime.Now.AddDays(-3).ToString();
        Save.Save();
        Start();
        Assert.Equal(1, Save.ContiueLoginDay);
    }

    [Fact]
    public void EnergyRecoversOfflineAndCountsDownIsSpentByPlayAndBoughtWithGems()
    {
        Save.Energy = 0;
        Save.Money2 = 2;
        // Written straight into PlayerPrefs with lastOnlineTime 15 minutes back, so Start sees the
        // time away: from 0, 15 minutes give 3 energy, one every five minutes, and after 1.5 s the
        // timer for the next shows just under 05:00.
        Save.lastOnlineTime = DateTime.Now.AddMinutes(-15).ToString();
        PlayerPrefs.SetString("SaveData", JsonUtility.ToJson(Save));
        Start();
        Wait(1.5f);
        Assert.InRange(Save.Energy, 3f, 3.1f);
        Assert.Matches(@"^04:5\d$", Shown("EnergyNext"));

        // With 3 energy, play is refused; the exchange offer starts at 5 energy, Add raises it to
        // 10 for both gems, and energy goes from 3 to 13.
        Assert.True(Click("ClickPlay"));
        Assert.Equal("体力不足", Shown("Info"));
        Assert.Equal("兑换5", Shown("Got"));
        Assert.True(Click("Add"));
        Assert.Equal("兑换10", Shown("Got"));
        Assert.True(Click("Yes"));
        Assert.Equal(0UL, Save.Money2);
        Assert.InRange(Save.Energy, 13f, 13.1f);
        Assert.Null(Shown("Got"));

        // Starting the level spends 5 energy (13 to 8) and opens the playing window.
        Assert.True(Click("ClickPlay"));
        Assert.InRange(Save.Energy, 8f, 8.1f);
        Assert.True(GamePlayingWindow.Instance.logicOpenState);
        Assert.Contains("LevelStart id=level1", Log);
    }

    [Fact]
    public void TheFourUpgradesCostCoinsRaiseTheirLevelsAndReachTheLevel()
    {
        // Each upgrade's cost comes from row 0, which holds the costs from level 1; the four are
        // paid in turn from 1000 coins.
        var row = GameConfig.Instance.developDataSet[0];
        Save.Money = 1000;
        Assert.True(Click("TabFire"));
        Assert.True(Click("DevFireSpeed"));
        Assert.True(Click("DevFireDamage"));
        Assert.True(Click("TabCoin"));
        Assert.True(Click("DevSetCoinValue"));
        Assert.True(Click("DevSetCoinValue2"));
        Assert.Equal(1000 - row.fireSpeedNextCost - row.fireDamageNextCost - row.coinValueNextCost - row.coinValueNextCost2, Save.Money);
        Assert.Equal("金币价值(Lv2)", Shown("CoinValueLv"));
        Assert.Equal("离线收益(Lv2)", Shown("CoinValue2Lv"));

        // With no coins the upgrade is refused and the level stays at 2.
        Save.Money = 0;
        Assert.True(Click("DevSetCoinValue"));
        Assert.Equal("金币不足", Shown("Info"));
        Assert.Equal(2, Save.dLv_coinValue);

        // After a restart the levels come back from the save.
        Start();
        Assert.True(Click("TabFire"));
        Assert.Equal("射速(Lv2)", Shown("FireSpeedLv"));
        Assert.Equal("伤害(Lv2)", Shown("FireDamageLv"));
        Assert.Equal(2, Save.dLv_coinValue2);
        Play();
        // The level 2 values are in row 1: the ship's damage, and the level's coin total, which is
        // the drop count times the coin value.
        var next = GameConfig.Instance.developDataSet[1];
        Assert.Equal(next.fireDamage, Player.Instance.FireDamage);
        Assert.Equal((ulong)GameConfig.Instance.levelDataSet[0].coinDropCount * next.coinValue, GameManager.Instance.moneyTotalCurLevel);
    }

    [Fact]
    public void SecondWeaponIsChosenWhenUnlockedUpgradedUpToTheMainLevelAndFires()
    {
        // Entry 1 is FlyPan; until curLevel reaches its unlock level, choosing it only shows the
        // unlock message and the fire ball stays.
        var flyPan = GameConfigWeapon2.Instance.devStars[1];
        Save.Money = 1000;
        Assert.True(Click("TabWeapon"));
        Assert.True(Click("WeaponFlyPan"));
        Assert.Equal($"第{flyPan.unlockLevel}关解锁", Shown("Info"));
        Assert.IsType<SecondWeaponFireBall>(Player.Instance.secondWeaponCur);

        Save.curLevel = flyPan.unlockLevel;
        Assert.True(Click("WeaponFlyPan"));
        Assert.Equal(flyPan.weaponName, Save.curSelectWeapon2);
        Assert.IsType<SecondWeaponFlyPan>(Player.Instance.secondWeaponCur);
        // The weapon's parameter may not pass the main weapon's level, so the upgrade is refused
        // first and accepted once dLv_fireSpeed is 2.
        Assert.True(Click("DevSecondWeaponA"));
        Assert.Equal("副武器等级不能超过主武器", Shown("Info"));
        Save.dLv_fireSpeed = 2;
        Assert.True(Click("DevSecondWeaponA"));
        Assert.Equal($"{flyPan.paraNameA}(Lv2)", Shown("WeaponParaALv"));
        Assert.Equal(1000 - flyPan.devStar[0].paraANextCost, Save.Money);

        Play();
        // The pan's x scale must match parameter A of the level 2 star row, to 3 decimals.
        Assert.True(Until(() => GameArea.Instance.GetComponentsInChildren<Collision_Bullet>().Any(b => b.name == "FlyPan(Clone)"), 3));
        var pan = GameArea.Instance.GetComponentsInChildren<Collision_Bullet>().First(b => b.name == "FlyPan(Clone)");
        Assert.Equal(flyPan.devStar[1].paraA[0], pan.transform.localScale.x, 3);
    }

    [Fact]
    public void OfflineIncomeAccruesAndIsClaimedOnceOrThreefoldAfterAnAd()
    {
        // 1000 s unclaimed at one coin per 10 s gives 100 coins, and the 24 hour limit leaves
        // 86400 - 1000 = 85400 s, shown as 23:43.
        Save.lastClaimTimeMoney = DateTime.Now.AddSeconds(-1000).ToString();
        Save.Save();
        Start();
        Assert.Equal("100", Shown("TimeMoney"));
        Assert.Equal("23:43", Shown("TimeMoneyLeft"));
        Assert.True(Click("TimeMoneyClaim"));
        Assert.True(Click("Claim"));
        Assert.Equal(100UL, Save.Money);
        Assert.Equal("0", Shown("TimeMoney"));
        Assert.Contains("Bonus id= source=4 coin=100", Log);

        Save.lastClaimTimeMoney = DateTime.Now.AddSeconds(-500).ToString();
        Save.Save();
        Start();
        Assert.Equal("50", Shown("TimeMoney"));
        Assert.True(Click("TimeMoneyClaim"));
        // The threefold claim fails while the ad gives no reward, and nothing is paid; once the ad
        // rewards, 3 × 50 = 150 is added to the 100.
        Assert.True(Click("Claim3X"));
        Assert.Equal("广告播放失败", Shown("Info"));
        Assert.Equal(100UL, Save.Money);
        TJAds.rewardAnswer = Ad.发放奖励;
        Assert.True(Click("Claim3X"));
        Assert.Equal(100UL + 3 * 50, Save.Money);
        Assert.Null(Shown("ClaimInfo"));

        // Income stops at the configured 24 hours: 8640 ticks of 10 s.
        Save.lastClaimTimeMoney = DateTime.Now.AddHours(-30).ToString();
        Save.Save();
        Start();
        Assert.Equal("00:00", Shown("TimeMoneyLeft"));
        Assert.True(Click("TimeMoneyClaim"));
        Assert.True(Click("Claim"));
        // The 30 hours are capped at 8640 coins, added to the 250 already held.
        Assert.Equal(250UL + 8640, Save.Money);
    }

    [Fact]
    public void GemsBuyFiveHundredCoinValuesEach()
    {
        // One gem shows 2.5K coins; two Adds make three gems for 7.5K, leaving 10 - 3 = 7 gems,
        // and the restart shows that both values were saved.
        Save.Money2 = 10;
        Assert.True(Click("OpenMoney2ToMoneyWindow"));
        Assert.Equal("兑换2.5K", Shown("Got"));
        Assert.True(Click("Add"));
        Assert.True(Click("Add"));
        Assert.Equal("使用3", Shown("Cost"));
        Assert.Equal("兑换7.5K", Shown("Got"));
        Assert.True(Click("Yes"));
        Assert.Null(Shown("Got"));
        Assert.Contains("Event ToGold", Log);
        Start();
        Assert.Equal(7UL, Save.Money2);
        Assert.Equal(7500UL, Save.Money);
    }

    [Fact]
    public void AStrongShipPassesTheLevelAndKeepsItsCoins()
    {
        // Damage level 100 clears level 1 within 120 s, and a timeout prints the screen; the saved
        // coins must equal exactly the level's earnings, shown in short form.
        Save.dLv_fireDamage = 100;
        Play();
        Assert.True(Until(() => Shown("FinishTitle") != null, 120), string.Join("\n", Screen));
        Assert.Equal("闯关成功", Shown("FinishTitle"));
        Assert.Equal(2, Save.curLevel);
        Assert.True(Save.Money > 0);
        Assert.Equal(GameManager.Instance.moneyCurCurLevel, Save.Money);
        Assert.Equal(NumberT.NumberToShort(Save.Money), Shown("FinishMoney"));
        Assert.Contains("LevelFinish id=level1", Log);
    }

    [Fact]
    public void FirstLevelHelpFreezesVirusesAndReleasingSlowsTime()
    {
        // Without newPlayerHelpFin the help appears about 2.5 s in and holds the viruses still, so
        // a virus keeps its place over 0.5 s until the help is closed.
        Input.SetTouch(Finger);
        Assert.True(Click("ClickPlay"));
        Wait(2.5f);
        Assert.Equal("按住拖动飞机, 松手慢动作", Shown("PlayHelpInfo"));
        Assert.True(Until(() => Creater.Instance.virusesLive.Count > 0, 2));
        Wait(0.5f);
        var virus = Creater.Instance.virusesLive[0];
        // Measured in the game area, which shakes when a virus dies.
        var at = virus.transform.localPosition;
        Wait(0.5f);
        Assert.Equal(at, virus.transform.localPosition);
        Assert.True(Click("CloseNewPlayerHelp"));
        Assert.Null(Shown("PlayHelpInfo"));
        Assert.True(Save.newPlayerHelpFin);
        Wait(0.5f);
        Assert.NotEqual(at, virus.transform.localPosition);

        // Lifting the finger slows time to pauseTimeMin with the pause mask on; touching again
        // restores full speed within 0.1 s.
        Input.SetTouch(null);
        Wait(1);
        Assert.Equal(GamePlayingWindow.Instance.pauseTimeMin, Time.timeScale, 3);
        Assert.True(GamePlayingWindow.Instance.pauseMask.enabled);
        Input.SetTouch(Finger);
        Wait(0.1f);
        Assert.Equal(1, Time.timeScale);
        Assert.False(GamePlayingWindow.Instance.pauseMask.enabled);
    }

    [Fact]
    public void EachToolItemGivesItsEffectForItsTime()
    {
        // The expected effect during each buff, indexed in ToolItem.ToolType order and read back
        // by Effect: floats as short text, bullet names, or whether the wingman or the shield
        // acts.
        var during = new[] { "28", "0.2", "BulletGold(Clone)", "BulletDamage(Clone)", "True", "1.5", "7.5", "1.7", "F_Bullet(Clone)", "True" };
        foreach (ToolItem.ToolType type in Enum.GetValues(typeof(ToolItem.ToolType)))
        {
            Start();
            // Viruses on level 1 drop fire speed items; that one is tried where they drop others.
            Save.curLevel = type == ToolItem.ToolType.fireSpeedAdd ? 2 : 1;
            // Strong enough to live through each round, and 30 energy lets every Play start.
            Save.dLv_fireDamage = 100;
            Save.Energy = 30;
            Play();
            Wait(1.2f);
            var before = Effect(type);
            // The item is dropped on the ship so it is picked up at once.
            GameConfig.Instance.toolItems[(int)type].toolItem.CreateObjInGameArea(Player.Instance.transform.position);
            // The wingman needs half a second to join and then fires with the ship's next shot.
            Wait(1.2f);
            Assert.Contains("Buff: " + type, Screen);
            // The type is put into both values so that a failing assert names the item.
            Assert.Equal(type + " " + during[(int)type], type + " " + Effect(type));
            // After another 10.5 s the buff has ended and the effect is back to its value from
            // before the pickup.
            Wait(10.5f);
            Assert.DoesNotContain("Buff: " + type, Screen);
            Assert.Equal(before, Effect(type));
        }
    }

    [Fact]
    public void AWingmanWhoseBuffEndsBeforeItsStartLeavesAndDoesNotFireInTheNextLevel()
    {
        // Picked up with the playing window closed, the buff ends at once.
        GamePlayingWindow.Instance.Buff_wingman();
        Save.dLv_fireDamage = 100;
        Play();
        Wait(1.2f);
        // False: no bullet flies from the wingman's place while the level runs.
        Assert.Equal("False", Effect(ToolItem.ToolType.wingman));
    }

    /// <summary>
    /// Reads one buff's visible effect as text: through the invariant 0.## format, 1.5f becomes
    /// "1.5" and 0.2f becomes "0.2"; other values go through ToString.
    /// </summary>
    static string Effect(ToolItem.ToolType type)
    {
        var w = GamePlayingWindow.Instance;
        var p = Player.Instance;
        object v;
        switch (type)
        {
            case ToolItem.ToolType.fireSpeedAdd:
                // An empty fixed-speed list means the upgraded fire speed is in use, reported as
                // "upgrades".
                v = p.fireSpeedFixed.Count == 0 ? "upgrades" : p.fireSpeedFixed.MaxValue;
                break;
            case ToolItem.ToolType.virusSlow:
            case ToolItem.ToolType.virusFast:
                v = w.virusSpeedEnv.TotalValueMultiply;
                break;
            case ToolItem.ToolType.virusBig:
                v = w.virusSizeEnv.TotalValueMultiply;
                break;
            case ToolItem.ToolType.playerSlow:
                v = p.speeds.TotalValueMultiply;
                break;
            case ToolItem.ToolType.wingman:
                var x = p.wingmanPos.position.x;
                // A bullet within 0.4 units sideways of the wingman's place counts as wingman
                // fire.
                v = GameArea.Instance.GetComponentsInChildren<Collision_Bullet>().Any(b => Math.Abs(b.transform.position.x - x) < 0.4f);
                break;
            case ToolItem.ToolType.shield:
                v = p.shield.gameObject.activeSelf;
                break;
            default:
                // The items that change bullets are told apart by the name of the last matching
                // bullet, such as BulletGold(Clone).
                v = GameArea.Instance.GetComponentsInChildren<Collision_Bullet>().Last(b => b.name.Contains("Bullet")).name;
                break;
        }
        return v is float f ? f.ToString("0.##", CultureInfo.InvariantCulture) : v.ToString();
    }

    [Fact]
    public void ADeadShipRelivesOnceByGemsOrAdThenFailsForReal()
    {
        // Tough viruses that only drop a debuff, so the ship does not clear the level while running into them.
        Save.curLevel = 6;
        Save.HardLvOffsetHP = 2;
        Play();
        Assert.True(RunIntoVirus(60));
        Assert.True(Until(() => Shown("ReliveTitle") != null, 3));
        // The ad relive fails without a rewarding ad answer; the gem relive uses all 3 gems and
        // resumes play with the shield on and the head sprite shown again.
        Assert.True(Click("Relive"));
        Assert.Equal("广告播放失败", Shown("Info"));
        Save.Money2 = 3;
        Assert.True(Click("ReliveRuby"));
        Assert.Equal(0UL, Save.Money2);
        Assert.Null(Shown("ReliveTitle"));
        Assert.Equal(Player.ActiveState.Game, Player.Instance.activeState);
        Assert.True(Player.Instance.shield.gameObject.activeSelf);
        Assert.True(Player.Instance.transform.Find("Head").GetComponentInChildren<SpriteRenderer>().enabled);

        // After a restart, a new run gets its relive from the rewarded ad.
        Start();
        Play();
        Assert.True(RunIntoVirus(60));
        Assert.True(Until(() => Shown("ReliveTitle") != null, 3));
        TJAds.rewardAnswer = Ad.发放奖励;
        Assert.True(Click("Relive"));
        Assert.Null(Shown("ReliveTitle"));
        Assert.Equal(Player.ActiveState.Game, Player.Instance.activeState);
        Assert.Contains("[TJAds] rewarded ad: 发放奖励", Log);

        // A further hit after that relive offers no relive and fails level 6, which stays current.
        Assert.True(RunIntoVirus(60));
        Assert.True(Until(() => Shown("FinishTitle") != null, 5));
        Assert.Null(Shown("ReliveTitle"));
        Assert.Equal("闯关失败", Shown("FinishTitle"));
        Assert.Equal(6, Save.curLevel);
        Assert.Contains("LevelFail id=level6", Log);
    }
}
