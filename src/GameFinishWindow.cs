using System.Collections;
using System.Linq;
using GameD;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shown on a pass and on a fail: the level's coins go into the save; ToMenu goes back to the menu,
/// through the random gift on every few passes.
/// </summary>
public class GameFinishWindow : GameWindowBase<GameFinishWindow>
{
    public Text titleText, moneyText;

    Coroutine toMenuProcess_ins;

    public override void Show(WindowAniType? effectAni = null)
    {
        base.Show(effectAni);
        toMenuProcess_ins = null;
        var gm = GameManager.Instance;
        titleText.text = gm.gameFin == true ? "闯关成功" : "闯关失败";
        moneyText.text = NumberT.NumberToShort(gm.moneyCurCurLevel);
        gm.saveData.MoneyAddWithEffect(gm.moneyCurCurLevel, SaveData.MoneyEffect.FlyMoney, new SaveData.MoneyChangePara
        {
            beginPos = moneyText.transform.position,
            beginPosIsScreenPos = true,
            effectCount = 20,
        });
        gm.saveData.Save();
    }

    public void ToMenu()
    {
        // A second click while the gift runs does nothing.
        if (toMenuProcess_ins != null)
            return;
        toMenuProcess_ins = StartCoroutine(ToMenuProcess());
    }

    IEnumerator ToMenuProcess()
    {
        var gm = GameManager.Instance;
        if (gm.gameFin == true)
        {
            gm.RandomGiftProcess.x += 1;
            if (gm.RandomGiftProcess.x >= gm.RandomGiftProcess.y)
            {
                gm.RandomGiftProcess.x = 0;
                yield return GameRandomGiftWindow.Instance.Process();
            }
        }
        gm.ToMenu();
        var menu = GameMenuWindow.Instance;
        menu.StartCoroutine(NewPlayerHelps(menu));
    }

    /// <summary>
    /// The upgrade tutorial, then, once it is done, the weapon tutorial when the new weapon it shows
    /// (step1_3_2's) is unlocked; each guards itself against running twice.
    /// </summary>
    static IEnumerator NewPlayerHelps(GameMenuWindow menu)
    {
        yield return menu.NewPlayerHelpProcess();
        var weaponName = menu.step1_3_2.GetComponent<GameMenuSecondWeaponItem>().weaponName;
        var unlock = GameConfigWeapon2.Instance.devStars.First(q => q.weaponName == weaponName).unlockLevel;
        var sd = GameManager.Instance.saveData;
        if (sd.newPlayerHelpFin2 && sd.curLevel >= unlock)
            yield return menu.NewPlayerHelpProcess3();
    }
}
