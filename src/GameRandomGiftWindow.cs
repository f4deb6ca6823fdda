/*
 * A gift window. Show plays ani2's "Process" animation and sets aniProcessing. A call through
 * GiftRoot to SendGiftOnAniEnd awards the current level's money times the multiplier of the
 * selected GiftInfo, then clears the flag. The Process coroutine waits for that flag, waits 3 more
 * seconds and closes.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameRandomGiftWindow : GameWindowBase<GameRandomGiftWindow>
{
    public Animator ani2;
    public GiftInfo select;

    public Transform effectBeginPos;
    protected override bool MainGroupManaged
    {
        get
        {
            return true;
        }
    }
    public override void Show(WindowAniType? effectAni = null)
    {
        base.Show(effectAni);
        ani2.Play("Process");
        aniProcessing = true;
    }
    bool aniProcessing;
    public void SendGiftOnAniEnd()
    {
        ulong gift = (ulong)select.gift;
        // For example, moneyCurCurLevel 200 with a gift of 5 awards 1000, with 50 fly effects
        // starting at effectBeginPos.
        GameManager.Instance.saveData.MoneyAddWithEffect(GameManager.Instance.moneyCurCurLevel * gift, GameD.SaveData.MoneyEffect.FlyMoney, new GameD.SaveData.MoneyChangePara() { beginPos = effectBeginPos.position, beginPosIsScreenPos = false, effectCount = 50 });

        TJGsa.Bonus(new TJGsa.Param()
        {
            source = 6,
            coin = (float)(GameManager.Instance.moneyCurCurLevel * gift)
        });
        aniProcessing = false;
    }
    public IEnumerator Process()
    {
        Show();
        while (aniProcessing)
        {
            yield return null;
        }
        // WaitForSeconds uses scaled time, so a lowered timeScale makes this wait longer.
        yield return new WaitForSeconds(3);
        Close();
    }
}
