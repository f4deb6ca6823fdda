/*
 * Checks the game's rules end to end: plain value types, the window stack, the save, energy
 * limits, number formatting and live play. Each test drives the scene through the PlayScene
 * helpers and then asserts on window state, the texts shown, the save and the log. Clicking is by
 * control name, Until polls a condition for some seconds, and Wait lets scene time pass.
 * Play-based tests step virus and player damage directly instead of simulating touches.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

/// <summary>The rules the jobs rest on; each test fails when its rule breaks.</summary>
public class RuleTests : PlayScene
{
    [Fact]
    public void MultiNumberValueKeepsEntriesPerKey()
    {
        // Entries are kept per key and multiplied together: after 2 and 3 under a and 0.5 under b,
        // the count is 3, the maximum is 3 and the product is 2*3*0.5 = 3.
        object a = new object(), b = new object();
        var m = new MultiNumberValue();
        Assert.Equal(1, m.TotalValueMultiply);
        m.Add(a, 2);
        m.Add(a, 3);
        m.Add(b, 0.5f);
        Assert.Equal(3, m.Count);
        Assert.Equal(3, m.MaxValue);
        Assert.Equal(3, m.TotalValueMultiply);
        // The indexer replaces all of a's entries with one, so the product becomes 4*0.5 = 2.
        m[a] = 4;
        Assert.Equal(2, m.Count);
        Assert.Equal(2, m.TotalValueMultiply);
        m.Add(a, 5);
        // Remove drops every entry of the key, so a's 5 goes with the rest and 0.5 is left as the
        // maximum.
        m.Remove(a);
        Assert.Equal(1, m.Count);
        Assert.Equal(0.5f, m.MaxValue);
        m.Remove(b);
        // With no entries left, the product falls back to the empty product, 1.
        Assert.Equal(1, m.TotalValueMultiply);
    }

    [Fact]
    public void MultiControlSetIsItsDefaultOnlyWhileEmptyAndReportsChangesOnly()
    {
        // Runs once per default so a report cannot pass by matching a fixed value.
        foreach (bool state in new[] { true, false })
        {
            var calls = new List<bool>();
            var set = new MultiControlSet<object>(state, calls.Add);
            object a = new object(), b = new object();
            set.Add(a);
            // Adding a again and then adding b leave the set non-empty, so no second report
            // follows the first flip to !state.
            set.Add(a);
            set.Add(b);
            set.Remove(a);
            Assert.Equal(new[] { !state }, calls);
            set.Remove(b);
            // Removing b a second time, when it is already absent, must not report again.
            set.Remove(b);
            Assert.Equal(new[] { !state, state }, calls);
        }
    }

    [Fact]
    public void MainWindowsReplaceEachOtherButNotTheOthers()
    {
        Assert.True(Click("ShowSetting"));
        // The settings and ads-claim windows are opened first so the test can show that they
        // outlast the switch from menu to shop.
        GameAdsClaimWindow.Instance.Show();
        Assert.True(Click("ToGameShop"));
        Assert.True(GameShopWindow.Instance.logicOpenState);
        Assert.False(GameMenuWindow.Instance.logicOpenState);
        // LevelCur is shown only while the menu is open.
        Assert.Null(Shown("LevelCur"));
        Assert.True(GameSettingWindow.Instance.logicOpenState);
        Assert.True(GameAdsClaimWindow.Instance.logicOpenState);
        Assert.True(Click("BackToMenu"));
        Assert.False(GameShopWindow.Instance.logicOpenState);
        Assert.Equal("1", Shown("LevelCur"));
    }

    [Fact]
    public void AClosedReliveWindowStillEndsTheRunWhenItsCountdownIsOver()
    {
        Play();
        // One point of damage is enough to bring up the relive window.
        Player.Instance.Damage(1);
        Assert.True(Until(() => GameReliveWindow.Instance.logicOpenState, 3));
        // Past the countdown the window has closed, yet the finish title is not shown at once; it
        // comes a little later, and the LevelFail entry is logged with it.
        Wait(3.2f);
        Assert.False(GameReliveWindow.Instance.logicOpenState);
        Assert.Null(Shown("FinishTitle"));
        Assert.True(Until(() => Shown("FinishTitle") != null, 3));
        Assert.Equal("闯关失败", Shown("FinishTitle"));
        Assert.Contains("LevelFail id=level1", Log);
    }

    [Fact]
    public void ProgressFallsWithTheVirusesHpAndThePassWaitsForTheShipToBeInPlay()
    {
        var live = Creater.Instance.virusesLive;
        Play();
        Wait(0.1f);
        // SetTouch(null) clears the touch input before viruses are hurt by hand.
        Input.SetTouch(null);
        Assert.True(Until(() => live.Count > 0, 2));
        Assert.Equal(100, Percent());
        Wait(0.01f);
        // One hit that leaves a single Hp must already move the slider below full.
        live[0].Damage(live[0].Hp - 1);
        Assert.True(GamePlayingWindow.Instance.sliderLevelLeft.value < 1);

        // born sums the viruses seen in each wave and stops one short of coinDropCount, so the
        // last virus is left for after the player is hurt.
        int born = 0, count = GameConfig.Instance.levelDataSet[0].coinDropCount, percent = 100;
        while (born < count - 1)
        {
            born += live.Count;
            KillAll();
            // Each wave may only lower the percent, and it must stay at least 1 until the last
            // virus dies.
            Assert.InRange(Percent(), 1, percent);
            percent = Percent();
            Assert.True(Until(() => live.Count > 0, 2));
        }
        Assert.True(percent < 100);
        Player.Instance.Damage(1);
        KillAll();
        Wait(1);
        Assert.Equal(0, Percent());
        // With the player down, clearing the last virus drops the percent to 0 but neither passes
        // the level nor shows the finish title.
        Assert.Equal(1, Save.curLevel);
        Assert.Null(Shown("FinishTitle"));

        Assert.True(Until(() => Shown("ReliveTitle") != null, 2));
        // Three gems are set so the ruby relive can be paid; only after the relive does the pass
        // come, raising curLevel to 2.
        Save.Money2 = 3;
        Assert.True(Click("ReliveRuby"));
        Assert.True(Until(() => Shown("FinishTitle") != null, 2));
        Assert.Equal("闯关成功", Shown("FinishTitle"));
        Assert.Equal(2, Save.curLevel);
    }

    static int Percent()
    {
        // Strips the prefix and the trailing percent sign from the LevelLeft text, so the prefix
        // followed by "87%" yields 87.
        return int.Parse(Shown("LevelLeft").Replace("剩余水果", "").TrimEnd('%'));
    }

    /// <summary>
    /// Hurts every virus to death, split ones too, each after its first frame (its Start has run).
    /// </summary>
    static void KillAll()
    {
        var live = Creater.Instance.virusesLive;
        // Ten rounds at most: split viruses appear after a kill and need a frame of their own
        // before they can be hit.
        for (int i = 0; i < 10 && live.Count > 0; i++)
        {
            Wait(0.01f);
            foreach (var v in live.Where(q => q.GetComponent<SortingGroup>().sortingOrder > 0).ToArray())
            {
                // ulong.MaxValue damage kills a virus whatever its Hp.
                v.Damage(ulong.MaxValue);
            }
        }
    }

    [Fact]
    public void GemExchangeWithTooFewGemsSaysSoAndSpendsNothing()
    {
        Save.Money2 = 2;
        Assert.True(Click("OpenMoney2ToMoneyWindow"));
        // Two Adds raise the cost shown to 3 gems, one more than the 2 held, so Yes must be
        // refused.
        Assert.True(Click("Add"));
        Assert.True(Click("Add"));
        Assert.True(Click("Yes"));
        Assert.Equal("钻石不足", Shown("Info"));
        Assert.Equal(2UL, Save.Money2);
        Assert.Equal(0UL, Save.Money);
        Assert.Equal("使用3", Shown("Cost"));
    }

    [Fact]
    public void TheSaveSurvivesARestartAndAnEmptySaveChangesNothing()
    {
        // The first start loads an empty save over the first values, which must keep them.
        Assert.Equal(30, Save.Energy);
        // Sound and shake are both on by default, and Energy starts at 30.
        Assert.True(Save.VoiceOn);
        Assert.True(Save.ShakeOn);

        Save.Money = 1234;
        Save.Money2 = 56;
        Save.curLevel = 7;
        Save.dLv_fireSpeed = 3;
        Save.ShakeOn = false;
        Save.HardLvOffsetHP = 1.5f;
        Save.dlv_secondWeaponPara.Add(new SaveData2.secondWeaponParaStr { weaponName = "飞盘", paraLvA = 4 });
        Save.Save();
        PlayerPrefs.filePath = PlayerPrefs.filePath;
        // Start reloads the scene, so every value asserted below must come from the saved data.
        Start();
        Assert.Equal(1234UL, Save.Money);
        Assert.Equal(56UL, Save.Money2);
        Assert.Equal(7, Save.curLevel);
        Assert.Equal(3, Save.dLv_fireSpeed);
        Assert.False(Save.ShakeOn);
        Assert.Equal(1.5f, Save.HardLvOffsetHP);
        Assert.Equal(4, Save.dlv_secondWeaponPara.Single(q => q.weaponName == "飞盘").paraLvA);
        Assert.Equal("7", Shown("LevelCur"));
    }

    [Fact]
    public void NumberToShortShortensThousands()
    {
        Assert.Equal("999", NumberT.NumberToShort(999UL));
        Assert.Equal("1K", NumberT.NumberToShort(1000UL));
        Assert.Equal("1.5K", NumberT.NumberToShort(1500UL));
        // The second argument is the format, so "0.0" keeps a trailing zero where the default
        // would drop it.
        Assert.Equal("2.5K", NumberT.NumberToShort(2500UL, "0.0"));
        // Values are rounded to one decimal: 12,345,678 becomes 12.3M.
        Assert.Equal("12.3M", NumberT.NumberToShort(12_345_678UL));
        Assert.Equal("4B", NumberT.NumberToShort(4_000_000_000UL));
        Assert.Equal("0.5", NumberT.NumberToShort(0.5f));
        Assert.Equal("1.2K", NumberT.NumberToShort(1234f));
    }

    [Fact]
    public void EnergyRisesOnlyUpToTheLevelsMaximumAndFallsFreely()
    {
        Assert.Equal(30, GameConfig.Instance.MaxEnergy);
        Save.Energy = 25;
        // Setting 40 is clamped to the maximum of 30.
        Save.Energy = 40;
        Assert.Equal(30, Save.Energy);
        // EnergyAddWithEffect may exceed the maximum, giving 35, and a later rise such as 36 is
        // refused because 35 is already above it.
        Save.EnergyAddWithEffect(5);
        Assert.Equal(35, Save.Energy);
        Save.Energy = 36;
        Assert.Equal(35, Save.Energy);
        Save.Energy = 2;
        Assert.Equal(2, Save.Energy);
        Save.curLevel = 11;
        Save.Energy = 100;
        // At level 11 the maximum is 40.
        Assert.Equal(40, Save.Energy);
    }

    [Fact]
    public void TheLastUpgradeLevelHasItsLevelAndWeaponParameterRows()
    {
        // The upgrades go up to developDataSet's last row; a level and a weapon parameter go as far.
        int top = GameConfig.Instance.developDataSet.Length;
        Save.curLevel = top;
        Save.dLv_fireSpeed = top;
        Save.Money = 1_000_000_000_000;
        Assert.True(Click("TabWeapon"));
        Assert.True(Click("WeaponFlyPan"));
        // One level short of the top, so a single upgrade click reaches the top and the label must
        // read Lv{top}.
        Save.dlv_secondWeaponPara.Single(q => q.weaponName == Save.curSelectWeapon2).paraLvA = top - 1;
        Assert.True(Click("DevSecondWeaponA"));
        Assert.Equal($"{GameConfigWeapon2.Instance.devStars[1].paraNameA}(Lv{top})", Shown("WeaponParaALv"));
        Play();
        // Playing at the top level must still spawn viruses, which needs a level row that far.
        Assert.True(Until(() => Creater.Instance.virusesLive.Count > 0, 2));
    }

    [Fact]
    public void EachShowingOfTheRandomGiftRollsItsMultiplierAnew()
    {
        var rolls = new HashSet<string>();
        for (int i = 0; i < 10; i++)
        {
            GameRandomGiftWindow.Instance.StartCoroutine(GameRandomGiftWindow.Instance.Process());
            Wait(1);
            rolls.Add(Shown("GiftMultiple"));
            // Each round waits 5.5 seconds in all, and more than one distinct multiplier among ten
            // showings proves that every showing rolls again.
            Wait(4.5f);
        }
        Assert.True(rolls.Count > 1);
    }

    class Probe : MonoBehaviour
    {
        public bool hitVirus;

        void OnCollisionEnter2D(Collision2D collision)
        {
            // The flag is only ever OR-ed, so one virus contact during a wait keeps it true.
            hitVirus |= collision.gameObject.GetComponent<VirusCommon>() != null;
        }
    }

    [Fact]
    public void AVirusHitBoxGrowsWithTheVirusBigDebuff()
    {
        Save.newPlayerHelpFin = true;
        Assert.True(Click("ClickPlay"));
        Assert.True(Until(() => Creater.Instance.virusesLive.Count > 0, 3));
        // Adds a zero entry, keyed by this test, to virusSpeedEnv before the probe is placed
        // relative to the virus's position.
        GamePlayingWindow.Instance.virusSpeedEnv.Add(this, 0);
        var virus = Creater.Instance.virusesLive[0];
        virus.SizeLevel = 1;
        var probe = new GameObject("Probe").AddComponent<Probe>();
        probe.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(0.1f, 0.1f);
        // Just beyond the box of size level 1, within it once the debuff makes it half as large again.
        probe.transform.position = virus.transform.position + Vector3.right * 0.6f;
        Wait(0.1f);
        Assert.False(probe.hitVirus);
        // The debuff must enlarge the collider, not only the sprite, for the probe to register a
        // hit.
        GamePlayingWindow.Instance.Buff_virusBig();
        Wait(0.1f);
        Assert.True(probe.hitVirus);
    }
}
