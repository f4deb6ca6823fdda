/*
 * Drives the main menu between rounds: it spends saved coins on upgrades, starts a round by
 * spending energy, shows and pays out offline income, and guides two tutorials. Each upgrade row
 * has a Dev method that checks the cost, spends it, raises a level in
 * GameManager.Instance.saveData and saves. It then calls a Fresh method, which re-reads the cost
 * table at level − 1 and redraws the row. Start subscribes to the save data's MoneyChange event,
 * so every coin change re-runs the four main Fresh methods and updates which buttons look
 * affordable. Show must run the Fresh methods before the level info, and a coroutine started in
 * Start keeps the offline-income display ticking.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections.Generic;
using GameD;
using System.Collections;
using System;
using System.Linq;

public class GameMenuWindow : GameWindowBase<GameMenuWindow>
{

    public Text energyNextText;
    public ToggleGroup bottomToggleGroup;
    [Space]
    public Sprite buttonNormal, buttonDisable;

    [Header("FireSpeed")]
    public Text fireSpeedLv;
    public Text fireSpeedValue, fireSpeedInfoDev;
    public Button fireSpeedButton;

    [Header("FireDamage")]
    public Text fireDamageLv;
    public Text fireDamageValue, fireDamageInfoDev;
    public Button fireDamageButton;

    [Header("CoinValue")]
    public Text coinValueLv;
    public Text coinValueValue, coinValueInfoDev;
    public Button coinValueButton;

    [Header("CoinValue2")]
    public Text coinValueLv2;
    public Text coinValueValue2, coinValueInfoDev2;
    public Button coinValueButton2;

    [Header("Effect")]
    public ParticleSystem updateMoneyEffect;

    /// <summary>
    /// Each of these badge objects is active while at least one button tracked in its matching
    /// lableLvUpState list is affordable.
    /// </summary>
    [Header("lable 1")]
    public GameObject LvUpEnable_1;
    [Header("lable 2")]
    public GameObject LvUpEnable_2;
    [Header("lable 3")]
    public GameObject LvUpEnable_3;

    [Header("LevelInfo")]
    [ArrayEx]
    public Text[] textsLevelInfo;
    [ArrayEx]
    public Image[] headsLevelInfo;

    /// <summary>
    /// When set, the next Show skips Player.LevelPrepare and the save, then clears the flag, so it
    /// only suppresses one Show.
    /// </summary>
    internal bool playerNotInitGame = false;

    /// <summary>
    /// Each list holds the buttons that are currently affordable, shared between two rows: list 1
    /// serves fire speed and fire damage, list 2 the two second-weapon parameters, list 3 both coin
    /// rows. A badge stays lit if either of its two buttons can be paid for.
    /// </summary>
    List<object> lableLvUpState_1 = new List<object>(2), lableLvUpState_2 = new List<object>(2), lableLvUpState_3 = new List<object>(2);
    [Header("TimeMoney")]
    public Text timeMoneyValueText;
    [Header("TimeMoney")]
    public Text timeMoneyCountDownText;
    public Image timeMoneyImg;
    public Transform timeMoneyEffectPos;
    public Button buyMoney2Button;

    [Header("SecondWeapon")]
    public Text secondWeaponParaALv;
    public Text secondWeaponParaAValue, secondWeaponParaAInfoDev;
    public Button secondWeaponParaAButton;

    public Text secondWeaponParaBLv;
    public Text secondWeaponParaBValue, secondWeaponParaBInfoDev;
    public Button secondWeaponParaBButton;
    [ArrayEx]
    public GameObject[] secondWeaponContents;
    [ArrayEx]
    public GameMenuSecondWeaponItem[] gameMenuSecondWeaponItems;
    public ToggleGroup gameMenuSecondWeaponItemsToggleGroup;

    [Header("NewPlayerHelp")]
    public Button clickButton;
    [Header("NewPlayerHelp")]
    public Button clickButton3;
    public Animator newPlayerHelp, newPlayerHelp3;
    public Text newPlayerHelpInfo, newPlayerHelpInfo3;
    public Toggle step1, step1_3, step1_3_2;

    public override void Close(WindowAniType? effectAni = null)
    {
        base.Close(effectAni);
        // The true argument lets the search include inactive children, and the null-conditional
        // skips the call when no such component exists.
        GetComponentInChildren<VELMENEX.SDK.redsystem.ChannelPromo3>(true)?.HideBoard();
        Ads.Instance.Close();
    }

    public void ClickPlay()
    {
        var sd = GameManager.Instance.saveData;
        var e = GameConfig.Instance.playGameCost;
        // The cost is checked before it is subtracted, so Energy never drops below zero here. When
        // energy is short, the method shows a message, opens the energy exchange window and
        // returns without starting a round.
        if (sd.Energy < e)
        {
            ShowInfo.Instance.Show("体力不足");
            OpenMoney2ToEnergyWindow();
            return;
        }
        // The save happens before GameBegin, so the spent energy is kept even if the round is
        // never finished.
        sd.Energy -= e;
        sd.Save();
        GameManager.Instance.GameBegin();
        Player.Instance.SimulateTouchDown();
    }

    void Update()
    {
        // logicOpenState comes from the base window; while the menu is logically closed, the
        // player's UI position is left alone.
        if (!logicOpenState) return;
        if (bottomToggleGroup.AnyTogglesOn()) Player.Instance.OpenUIPosMove();
        else Player.Instance.CloseUIPosMove();
    }

    void SetButtonState(Button b, bool enable)
    {
        if (!enable)
            b.image.sprite = buttonDisable;
        else
            b.image.sprite = buttonNormal;
    }





    /// <summary>
    /// The float is truncated toward zero, so 3.7 sets level 3. The table index is level − 1, so
    /// the value must be at least 1.
    /// </summary>
    public void SetFireSpeed(float v)
    {
        var i = (int)v;
        GameManager.Instance.saveData.dLv_fireSpeed = i;
        FreshFireSpeed();
    }
    public void DevFireSpeed()
    {
        var sd = GameManager.Instance.saveData;
        // Levels are 1-based: level 1 reads entry 0 of developDataSet, so the stored level must
        // lie between 1 and the table length.
        var v = GameConfig.Instance.developDataSet[sd.dLv_fireSpeed - 1];
        if (sd.Money < v.fireSpeedNextCost)
        {
            ShowInfo.Instance.Show("金币不足");
            OpenMoney2ToMoneyWindow();
            return;
        }
        // The row is redrawn after the increment, so it shows the cost of the next level, which is
        // the entry one higher in the table.
        sd.Money -= v.fireSpeedNextCost;
        sd.dLv_fireSpeed++;
        sd.Save();
        FreshFireSpeed();
        Player.Instance.updateBoom.Play();
        TJGsa.Use(new TJGsa.Param
        {
            id = "huoli",
            amount = 1,
            price = v.fireSpeedNextCost
        });
    }

    void FreshFireSpeed()
    {
        var sd = GameManager.Instance.saveData;
        var v = GameConfig.Instance.developDataSet[sd.dLv_fireSpeed - 1];
        fireSpeedInfoDev.text = NumberT.NumberToShort(v.fireSpeedNextCost);
        fireSpeedLv.text = $"射速(Lv{sd.dLv_fireSpeed})";
        fireSpeedValue.text = v.fireSpeed.ToString();
        // The button sprite and the shared badge both use the same affordability test: Money must
        // be at least the next cost.
        var e = sd.Money >= v.fireSpeedNextCost;
        SetButtonState(fireSpeedButton, e);
        FreshLvUpEnable(e, lableLvUpState_1, fireSpeedButton, LvUpEnable_1);
    }

    public void SetFireDamage(float v)
    {
        var i = (int)v;
        GameManager.Instance.saveData.dLv_fireDamage = i;
        FreshFireDamage();
    }
    public void DevFireDamage()
    {
        var sd = GameManager.Instance.saveData;
        var v = GameConfig.Instance.developDataSet[sd.dLv_fireDamage - 1];
        if (sd.Money < v.fireDamageNextCost)
        {
            ShowInfo.Instance.Show("金币不足");
            OpenMoney2ToMoneyWindow();
            return;
        }
        sd.Money -= v.fireDamageNextCost;
        sd.dLv_fireDamage++;
        sd.Save();
        FreshFireDamage();
        Player.Instance.updateBoom.Play();
        TJGsa.Use(new TJGsa.Param
        {
            id = "shesu",
            amount = 1,
            price = v.fireDamageNextCost
        });
    }
    void FreshFireDamage()
    {
        var sd = GameManager.Instance.saveData;
        var v = GameConfig.Instance.developDataSet[sd.dLv_fireDamage - 1];
        fireDamageInfoDev.text = NumberT.NumberToShort(v.fireDamageNextCost);
        fireDamageLv.text = $"伤害(Lv{sd.dLv_fireDamage})";
        fireDamageValue.text = NumberT.NumberToShort(v.fireDamage);
        var e = sd.Money >= v.fireDamageNextCost;
        SetButtonState(fireDamageButton, e);
        // This shares lableLvUpState_1 with the fire speed row, so LvUpEnable_1 stays on if either
        // of these two upgrades is affordable.
        FreshLvUpEnable(e, lableLvUpState_1, fireDamageButton, LvUpEnable_1);
    }


    public void SetCoinValue(float v)
    {
        var i = (int)v;
        GameManager.Instance.saveData.dLv_coinValue = i;
        FreshCoinValue();
    }
    public void DevSetCoinValue()
    {
        var sd = GameManager.Instance.saveData;
        var v = GameConfig.Instance.developDataSet[sd.dLv_coinValue - 1];
        // Unlike the fire rows, this opens the exchange window before showing the message; the
        // early return still leaves money and level untouched.
        if (sd.Money < v.coinValueNextCost)
        {
            OpenMoney2ToMoneyWindow();
            ShowInfo.Instance.Show("金币不足");
            return;
        }
        sd.Money -= v.coinValueNextCost;
        sd.dLv_coinValue++;
        sd.Save();
        FreshCoinValue();
        updateMoneyEffect.Play();
        TJGsa.Use(new TJGsa.Param
        {
            id = "jiazhi",
            amount = 1,
            price = v.coinValueNextCost
        });
    }
    void FreshCoinValue()
    {
        var sd = GameManager.Instance.saveData;
        var v = GameConfig.Instance.developDataSet[sd.dLv_coinValue - 1];
        coinValueInfoDev.text = NumberT.NumberToShort(v.coinValueNextCost);
        // The level and value labels are optional and are tested through the Unity object check,
        // but coinValueInfoDev and coinValueButton are used without a check.
        if (coinValueLv)
            coinValueLv.text = $"金币价值(Lv{sd.dLv_coinValue})";
        if (coinValueValue)
            coinValueValue.text = NumberT.NumberToShort(v.coinValue);
        var e = sd.Money >= v.coinValueNextCost;
        SetButtonState(coinValueButton, e);
        FreshLvUpEnable(e, lableLvUpState_3, coinValueButton, LvUpEnable_3);
    }

    public void SetCoinValue2(float v)
    {
        var i = (int)v;
        GameManager.Instance.saveData.dLv_coinValue2 = i;
        FreshCoinValue2();
    }
    public void DevSetCoinValue2()
    {
        var sd = GameManager.Instance.saveData;
        var v = GameConfig.Instance.developDataSet[sd.dLv_coinValue2 - 1];
        // This offline-income upgrade reads its own cost column, coinValueNextCost2, from the same
        // developDataSet rows. Raising dLv_coinValue2 also raises the per-tick income used by
        // FreshTimeMoneyShow.
        if (sd.Money < v.coinValueNextCost2)
        {
            OpenMoney2ToMoneyWindow();
            ShowInfo.Instance.Show("金币不足");
            return;
        }
        sd.Money -= v.coinValueNextCost2;
        sd.dLv_coinValue2++;
        sd.Save();
        FreshCoinValue2();
        updateMoneyEffect.Play();
        TJGsa.Use(new TJGsa.Param
        {
            id = "lixian",
            amount = 1,
            price = v.coinValueNextCost2
        });
    }
    void FreshCoinValue2()
    {
        var sd = GameManager.Instance.saveData;
        var v = GameConfig.Instance.developDataSet[sd.dLv_coinValue2 - 1];
        coinValueInfoDev2.text = NumberT.NumberToShort(v.coinValueNextCost2);
        if (coinValueLv2)
            coinValueLv2.text = $"离线收益(Lv{sd.dLv_coinValue2})";
        if (coinValueValue2)
            coinValueValue2.text = NumberT.NumberToShort(v.coinValue2);
        var e = sd.Money >= v.coinValueNextCost2;
        SetButtonState(coinValueButton2, e);
        FreshLvUpEnable(e, lableLvUpState_3, coinValueButton2, LvUpEnable_3);
    }

    /// <summary>
    /// The list acts as a set: adding checks for duplicates first, and removing an item that is
    /// absent does nothing. With fire speed affordable and fire damage not, list 1 holds one
    /// button, so Count is 1 and the badge is shown.
    /// </summary>
    void FreshLvUpEnable(bool e, List<object> list, object addItem, GameObject enableObj)
    {
        if (e)
        {
            if (!list.Contains(addItem)) list.Add(addItem);
        }
        else list.Remove(addItem);
        enableObj.SetActive(list.Count > 0);
    }
    protected override bool Awake()
    {
        // The second-weapon panels start hidden; SelectSecondWeapon is the only code here that
        // shows them, so they stay hidden until a saved or chosen weapon matches an item.
        foreach (var item in secondWeaponContents)
        {
            item.SetActive(false);
        }

        return base.Awake();
    }
    void Start()
    {

        fireSpeedButton.onClick.AddListener(DevFireSpeed);
        fireDamageButton.onClick.AddListener(DevFireDamage);
        // The coin buttons use null-conditionals because those rows may be absent; the other
        // buttons must be assigned or Start throws.
        coinValueButton?.onClick.AddListener(DevSetCoinValue);
        coinValueButton2?.onClick.AddListener(DevSetCoinValue2);
        secondWeaponParaAButton.onClick.AddListener(() => DevSecondWeapon(true));
        secondWeaponParaBButton.onClick.AddListener(() => DevSecondWeapon(false));
        buyMoney2Button.onClick.AddListener(OpenBuyMoney2Window);

        // This event keeps the button states and badges of the four main rows in step with every
        // money change, including payouts from the offline-income claim.
        GameManager.Instance.saveData.MoneyChange += SaveData_MoneyChange;
        StartCoroutine(TimeMoneyBeat());
    }

    /// <summary>
    /// The event arguments are ignored; every change refreshes all four main rows.
    /// </summary>
    private void SaveData_MoneyChange(ulong arg1, SaveData.MoneyEffect arg2, SaveData.MoneyChangePara arg3)
    {
        FreshFireSpeed();
        FreshFireDamage();
        FreshCoinValue();
        FreshCoinValue2();
    }

    /// <summary>
    /// ulong.Parse throws on non-numeric, negative or oversized input, and nothing here catches it.
    /// </summary>
    public void SetMoney(string v)
    {
        GameManager.Instance.saveData.Money = ulong.Parse(v);
    }
    public void FreshLevelInfo()
    {
        FreshLevelInfoC(textsLevelInfo, headsLevelInfo);
    }
    /// <summary>
    /// Takes the arrays as parameters, so other views can reuse the same layout. Each array must
    /// have at least three slots: previous, current and next level.
    /// </summary>
    public void FreshLevelInfoC(Text[] textsLevelInfo_, Image[] headsLevelInfo_)
    {
        var l = GameManager.Instance.saveData.curLevel;
        textsLevelInfo_[0].text = (l - 1).ToString();
        textsLevelInfo_[1].text = (l).ToString();
        textsLevelInfo_[2].text = (l + 1).ToString();

        // A head icon marks a level that is a positive multiple of 5. For curLevel 5, the slots
        // show 4, 5 and 6, and only the middle head is enabled. For curLevel 1, the previous slot
        // shows 0 and stays hidden because 0 is not greater than 0.
        headsLevelInfo_[0].enabled = (l - 1) % 5 == 0 && l - 1 > 0;
        headsLevelInfo_[1].enabled = (l + 0) % 5 == 0 && l + 0 > 0;
        headsLevelInfo_[2].enabled = (l + 1) % 5 == 0 && l + 1 > 0;
    }
    public void SetLevel(string v)
    {
        GameManager.Instance.saveData.curLevel = int.Parse(v);
        FreshLevelInfo();
    }
    public void SetMoney2(string v)
    {
        GameManager.Instance.saveData.Money2 = ulong.Parse(v);
    }

    public override void Show(WindowAniType? effectAni = null)
    {
        base.Show(effectAni);
        Ads.Instance.Show();
        FreshFireDamage();
        FreshFireSpeed();
        FreshCoinValue();
        FreshCoinValue2();
        // FreshWeapon2OnShow may call SelectSecondWeapon, which pushes the saved second-weapon
        // stats to the Player before the round is prepared below.
        FreshWeapon2OnShow();
        FreshLevelInfo();
        // The day gift opens only when all of these hold together: gameFin is false, the level is
        // at least 10, exactly one failure has been counted, and gamePayOn is set.
        if (GameManager.Instance.gameFin == false)
            if (GameManager.Instance.saveData.curLevel >= 10)
                if (GameManager.Instance.gameFailCount == 1 && GameManager.Instance.gamePayOn)
                    GameDayGiftWindow.Instance.Show();

        if (playerNotInitGame)
        {
            playerNotInitGame = false;
        }
        else
        {
            Player.Instance.LevelPrepare();
            Player.Instance.activeState = Player.ActiveState.UI;
            GameManager.Instance.saveData.Save();
        }
    }



    /// <summary>
    /// Runs for the whole life of the window. Each pass fills timeMoneyImg from 0 toward 1 over one
    /// income interval, then recomputes the payout. It uses unscaled delta time, so a changed
    /// Time.timeScale does not slow the bar.
    /// </summary>
    IEnumerator TimeMoneyBeat()
    {
        var cfg = GameConfig.Instance;
        float t;
        FreshTimeMoneyShow();

        while (true)
        {
            t = cfg.timeMoney_everySecondGotOne;
            while (t > 0)
            {
                yield return null;
                t -= Time.unscaledDeltaTime;
                // t can drop below zero on the last frame, so the fraction can slightly exceed 1
                // before the loop ends.
                timeMoneyImg.fillAmount = 1 - (t / cfg.timeMoney_everySecondGotOne);
            }
            FreshTimeMoneyShow();
        }
    }

    private void FreshTimeMoneyShow()
    {
        var cfg = GameConfig.Instance;
        var sd = GameManager.Instance.saveData;
        var gm = GameManager.Instance;
        // Adding half an interval rounds the tick count to the nearest interval instead of down.
        // With a 60 s interval and 90 s elapsed, this gives 120 s and 2 ticks.
        var passTime = DateTime.Now - gm.lastClaimTimeMoney + new TimeSpan(0, 0, (int)(cfg.timeMoney_everySecondGotOne * .5f));

        // Whole intervals, up to the configured maximum hours, are truncated to ulong before
        // multiplying by the per-tick value from the offline-income level. A tick count of 3 with
        // coinValue2 = 50 gives 150.
        gm.TimeMoneyCur = (ulong)(Math.Min(passTime.TotalSeconds, cfg.timeMoney_maxHour * 3600d) / cfg.timeMoney_everySecondGotOne)
            * cfg.developDataSet[sd.dLv_coinValue2 - 1].coinValue2;
        timeMoneyValueText.text = NumberT.NumberToShort(gm.TimeMoneyCur);

        // The countdown shows how long until the cap in timeMoney_maxHour is reached, and clamps
        // to zero once the elapsed time is past it.
        var max2 = new TimeSpan(cfg.timeMoney_maxHour, 0, 0);
        var leftTime = max2 < passTime ? new TimeSpan(0) : (max2 - passTime);
        timeMoneyCountDownText.text = leftTime.ToString("hh\\:mm");
    }

    public void TimeMoneyClaim()
    {
        var sd = GameManager.Instance.saveData;
        var gm = GameManager.Instance;
        // A zero payout does nothing, so the claim window never opens with nothing to give.
        if (gm.TimeMoneyCur == 0) return;
        var w = GameAdsClaimWindow.Instance;
        // Both callbacks read gm.TimeMoneyCur when the player picks an option, not when they are
        // assigned, so the value may have grown by a tick in between. Assigning them replaces any
        // earlier callbacks on the shared window instance.
        w.claimNormal = () =>
        {
            var claimed = gm.TimeMoneyCur;
            sd.MoneyAddWithEffect(gm.TimeMoneyCur, SaveData.MoneyEffect.FlyMoney, new SaveData.MoneyChangePara()
            {
                beginPos = timeMoneyEffectPos.position,
                effectCount = 15,
            });
            // The claim time is written to the save before gm.FreshTimeMoneyClaimTimeFromSave is
            // called. The count is then zeroed and the display redrawn, which restarts
            // accumulation from now.
            sd.lastClaimTimeMoney = DateTime.Now.ToString();
            gm.FreshTimeMoneyClaimTimeFromSave();
            gm.TimeMoneyCur = 0;
            sd.Save();
            FreshTimeMoneyShow();
            TJGsa.Event("OffLine");
            TJGsa.Bonus(new TJGsa.Param
            {
                source = 4,
                coin = claimed
            });
        };
        w.claim3X = () =>
        {
            // The bonus path pays three times the current value and triples the fly-money effects
            // from 15 to 45.
            var claimed = gm.TimeMoneyCur * 3;
            sd.MoneyAddWithEffect(gm.TimeMoneyCur * 3, SaveData.MoneyEffect.FlyMoney, new SaveData.MoneyChangePara()
            {
                beginPos = timeMoneyEffectPos.position,
                effectCount = 45,
            });
            sd.lastClaimTimeMoney = DateTime.Now.ToString();
            gm.FreshTimeMoneyClaimTimeFromSave();
            gm.TimeMoneyCur = 0;
            sd.Save();
            FreshTimeMoneyShow();
            TJGsa.Event("ADOffLine");
            TJGsa.Bonus(new TJGsa.Param
            {
                source = 5,
                coin = claimed
            });
        };
        w.Show();
    }

    public void OpenMoney2ToMoneyWindow()
    {
        GameMoney2WindowToMoney.Instance.Show();
    }
    public void OpenMoney2ToEnergyWindow()
    {
        GameMoney2WindowToEnergy.Instance.Show();
    }
    public void OpenBuyMoney2Window()
    {
        GameBuyMoney2Window.Instance.Show();
    }

    public void OpenBuyMoney2WindowInCd()
    {
        StartCoroutine(AdsBuyMoney2CdProcess());
    }
    /// <summary>
    /// Adds the button to the MuteControlActiveState control list for 20 seconds, then removes it.
    /// WaitForSeconds uses scaled time, so a changed timeScale stretches or shortens the wait.
    /// </summary>
    IEnumerator AdsBuyMoney2CdProcess()
    {
        var l = buyMoney2Button.GetComponent<MuteControlActiveState>();
        l.control.Add(buyMoney2Button);
        yield return new WaitForSeconds(20);
        l.control.Remove(buyMoney2Button);
    }


    /// <summary>
    /// Reads the save on every access, so it always reflects the most recent SelectSecondWeapon.
    /// </summary>
    string SecondWeaponNameCur { get { return GameManager.Instance.saveData.curSelectWeapon2; } }

    /// <summary>
    /// For the saved weapon, the toggle's onValueChanged is invoked by hand before isOn is set.
    /// This runs the listeners even when the toggle was already on, because setting isOn alone
    /// would not fire the event then. Every other item is switched off.
    /// </summary>
    void FreshWeapon2OnShow()
    {
        var sd = GameManager.Instance.saveData;
        foreach (var item in gameMenuSecondWeaponItems)
        {
            if (item.weaponName == sd.curSelectWeapon2)
            {
                item.GetComponent<Toggle>().onValueChanged.Invoke(true);
                item.GetComponent<Toggle>().isOn = true;
                SelectSecondWeapon(item.weaponName);
            }
            else
            {
                item.GetComponent<Toggle>().isOn = false;
            }
        }
    }
    /// <summary>
    /// weaponName must exist in both GameConfigWeapon2.devStars and gameMenuSecondWeaponItems. The
    /// code does not guard against a missing entry: First throws, and a null w2f fails on devStar.
    /// The method always returns true.
    /// </summary>
    public bool SelectSecondWeapon(string weaponName)
    {
        foreach (var i in secondWeaponContents)
        {
            i.SetActive(true);
        }
        var w2f = GameConfigWeapon2.Instance.devStars.FirstOrDefault(q => q.weaponName == weaponName);
        // The name is saved before GetCurWeapon2Save runs, because that method looks up the entry
        // by SecondWeaponNameCur.
        GameManager.Instance.saveData.curSelectWeapon2 = weaponName;
        var cur = GetCurWeapon2Save();
        Player.Instance.SetSecondWeapon(gameMenuSecondWeaponItems.First(q => q.weaponName == weaponName).secondWeaponPrefab);
        Player.Instance.SetSecondWeaponDamage(
            w2f.devStar[cur.paraLvA - 1].paraA
            , w2f.devStar[cur.paraLvB - 1].paraB
        );
        FreshSecondWeaponUpdate();
        return true;
    }
    /// <summary>
    /// Like the main setters, this truncates the float and sets a level directly without charging.
    /// It does not save, so the change persists only when a later Save runs.
    /// </summary>
    public void SetSecondWeaponParaA(float v)
    {
        var i = (int)v;
        var cur = GetCurWeapon2Save();
        cur.paraLvA = i;
        FreshSecondWeaponUpdate();
    }
    public void SetSecondWeaponParaB(float v)
    {
        var i = (int)v;
        var cur = GetCurWeapon2Save();
        cur.paraLvB = i;
        FreshSecondWeaponUpdate();
    }
    public void DevSecondWeapon(bool paraA)
    {
        var sd = GameManager.Instance.saveData;
        var w2f = GameConfigWeapon2.Instance.devStars.FirstOrDefault(q => q.weaponName == SecondWeaponNameCur);
        var cs = GetCurWeapon2Save();


        // Parameter A is capped by the fire speed level and parameter B by the fire damage level.
        // With fire speed at Lv 3, parameter A can be raised from 2 to 3 but not beyond.
        var lvCompare = paraA ? cs.paraLvA : cs.paraLvB;
        var lvBank = paraA ? sd.dLv_fireSpeed : sd.dLv_fireDamage;
        if (lvCompare >= lvBank)
        {
            ShowInfo.Instance.Show("副武器等级不能超过主武器");
            return;
        }

        // The cost is the next-level cost stored in the entry for the current level, the same
        // level − 1 indexing used by the main rows.
        var currentValue = paraA ? w2f.devStar[cs.paraLvA - 1].paraANextCost : w2f.devStar[cs.paraLvB - 1].paraBNextCost;
        if (sd.Money < currentValue)
        {
            ShowInfo.Instance.Show("金币不足");
            OpenMoney2ToMoneyWindow();
            return;
        }
        sd.Money -= currentValue;
        // cs refers to the object stored in dlv_secondWeaponPara, so the increment lands in save
        // data that the following Save writes out.
        if (paraA) cs.paraLvA++;
        else cs.paraLvB++;
        sd.Save();
        FreshSecondWeaponUpdate();
        Player.Instance.updateBoom.Play();
        TJGsa.Use(new TJGsa.Param
        {
            id = "huoli2",
            amount = 1,
            price = currentValue
        });
    }

    /// <summary>
    /// Creates and stores an entry the first time a weapon is looked up, so callers always get a
    /// non-null record for the current weapon.
    /// </summary>
    public SaveData2.secondWeaponParaStr GetCurWeapon2Save()
    {
        var sd = GameManager.Instance.saveData;
        var cs = sd.dlv_secondWeaponPara.FirstOrDefault(q => q.weaponName == SecondWeaponNameCur);
        if (cs == null)
        {
            cs = new SaveData2.secondWeaponParaStr() { weaponName = SecondWeaponNameCur };
            sd.dlv_secondWeaponPara.Add(cs);
        }
        return cs;
    }
    void FreshSecondWeaponUpdate()
    {
        var sd = GameManager.Instance.saveData;
        var w2f = GameConfigWeapon2.Instance.devStars.FirstOrDefault(q => q.weaponName == SecondWeaponNameCur);

        var cs = GetCurWeapon2Save();

        // Both parameter levels index the same devStar table, one column each, so both must stay
        // within 1 and the table length.
        var csA = w2f.devStar[cs.paraLvA - 1];
        var csB = w2f.devStar[cs.paraLvB - 1];

        secondWeaponParaAInfoDev.text = NumberT.NumberToShort(csA.paraANextCost);
        secondWeaponParaBInfoDev.text = NumberT.NumberToShort(csB.paraBNextCost);
        secondWeaponParaALv.text = $"{w2f.paraNameA}(Lv{cs.paraLvA})";
        secondWeaponParaBLv.text = $"{w2f.paraNameB}(Lv{cs.paraLvB})";
        // Only the first element of each parameter array is displayed, while the full arrays are
        // passed to the Player below.
        secondWeaponParaAValue.text = NumberT.NumberToShort(csA.paraA[0]);
        secondWeaponParaBValue.text = NumberT.NumberToShort(csB.paraB[0]);

        var e = sd.Money >= csA.paraANextCost;
        SetButtonState(secondWeaponParaAButton, e);
        var e2 = sd.Money >= csB.paraBNextCost;
        SetButtonState(secondWeaponParaBButton, e2);

        FreshLvUpEnable(e, lableLvUpState_2, secondWeaponParaAButton, LvUpEnable_2);
        FreshLvUpEnable(e2, lableLvUpState_2, secondWeaponParaBButton, LvUpEnable_2);

        // Pushing the stats here means any level change, whether bought or set directly, updates
        // the Player's second weapon at once.
        Player.Instance.SetSecondWeaponDamage(w2f.devStar[cs.paraLvA - 1].paraA, w2f.devStar[cs.paraLvB - 1].paraB);

    }

    /// <summary>
    /// These editor context-menu entries clear the finished flag so the tutorial can be replayed.
    /// </summary>
    [ContextMenu("TestNPH")]
    public void TestNPH()
    {
        var sd = GameManager.Instance.saveData;
        sd.newPlayerHelpFin2 = false;
        StartCoroutine(NewPlayerHelpProcess());
    }
    public IEnumerator NewPlayerHelpProcess()
    {
        var sd = GameManager.Instance.saveData;
        // Runs only once the game flag gameFin is true and this tutorial has not already run. The
        // flag is set before the first step, so a second start while this one waits exits here.
        if (sd.newPlayerHelpFin2 || GameManager.Instance.gameFin == false) yield break;
        sd.newPlayerHelpFin2 = true;

        newPlayerHelp.gameObject.SetActive(true);
        newPlayerHelpInfo.text = "点击这里升级火力";
        // Each step waits for a tap on the overlay button and then performs the real action, so
        // step two really buys a fire speed level through DevFireSpeed.
        yield return StartCoroutine(WaitTouch(1, () => step1.onValueChanged.Invoke(true), "Step", false));
        newPlayerHelpInfo.text = "射速影响子弹数量";
        yield return StartCoroutine(WaitTouch(1, () => fireSpeedButton.onClick.Invoke(), "Step2", false));
        newPlayerHelpInfo.text = "火力影响射击伤害";
        yield return StartCoroutine(WaitTouch(1, () => fireDamageButton.onClick.Invoke(), "Step3", false));

        step1.onValueChanged.Invoke(false);
        newPlayerHelp.gameObject.SetActive(false);
    }

    [ContextMenu("TestNPH3")]
    public void TestNPH3()
    {
        var sd = GameManager.Instance.saveData;
        sd.newPlayerHelpFin3 = false;
        StartCoroutine(NewPlayerHelpProcess3());
    }
    /// <summary>
    /// The same pattern as the first tutorial, but it uses the second overlay and does not depend
    /// on gameFin. Steps three and four buy second-weapon parameter levels through DevSecondWeapon,
    /// so its level cap still applies.
    /// </summary>
    public IEnumerator NewPlayerHelpProcess3()
    {
        var sd = GameManager.Instance.saveData;
        if (sd.newPlayerHelpFin3) yield break;
        sd.newPlayerHelpFin3 = true;

        newPlayerHelp3.gameObject.SetActive(true);
        newPlayerHelpInfo3.text = "点击这里更换武器";
        yield return StartCoroutine(WaitTouch(2, () => step1_3.onValueChanged.Invoke(true), "Step", false));
        newPlayerHelpInfo3.text = "选择一个新的武器";
        yield return StartCoroutine(WaitTouch(2, () => step1_3_2.onValueChanged.Invoke(true), "Step2", false));
        newPlayerHelpInfo3.text = "升级武器攻击范围";
        yield return StartCoroutine(WaitTouch(2, () => secondWeaponParaAButton.onClick.Invoke(), "Step3", false));
        newPlayerHelpInfo3.text = "升级武器攻击伤害";
        yield return StartCoroutine(WaitTouch(2, () => secondWeaponParaBButton.onClick.Invoke(), "Step4", false));

        step1_3.onValueChanged.Invoke(false);
        newPlayerHelp3.gameObject.SetActive(false);
    }

    /// <summary>
    /// index selects the overlay: 1 for the first tutorial and 2 for the second. Any other value
    /// leaves b null. The aniPos state is played on that overlay's animator.
    /// </summary>
    IEnumerator WaitTouch(int index, Action TouchFinFunc, string aniPos, bool closeMaskFin = true)
    {
        Button b = null;
        if (index == 1)
        {
            b = clickButton;
            newPlayerHelp.Play(aniPos);
        }
        else if (index == 2)
        {
            b = clickButton3;
            newPlayerHelp3.Play(aniPos);
        }
        bool funButtonTouchFin = false;
        // Clearing the listeners first ensures that only the current step's action runs on the
        // next tap, and that earlier steps' actions do not run again.
        b.onClick.RemoveAllListeners();
        b.onClick.AddListener(() =>
        {
            TouchFinFunc();

            funButtonTouchFin = true;
        });
        // Polls once per frame until the tap sets the flag, which lets the calling coroutine move
        // on to its next step.
        while (funButtonTouchFin == false)
        {
            yield return null;
        }
    }


    public void ToGameShop()
    {
        GameWindowManager.ShowWindowManaged(GameShopWindow.Instance, true, WindowAniType.L2RFade, WindowAniType.L2RFade);
    }

    public void ToVIPWindow()
    {
        GameVIPGiftWindow.Instance.Show();
    }

    object VIPButtonLock = new object();
}
