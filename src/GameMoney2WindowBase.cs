/*
 * An exchange window where a slider chooses a count n, and each change rewrites the cost labels
 * and the amount received. In money mode, the amount received is n*500 times the coinValue of the
 * player's current coin-value development level; otherwise it is 5*n. Start connects the slider
 * and the yes button. Two concrete windows close the generic base, and each calls TJGsa.Event with
 * its own name after the base Show.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class GameMoney2Window<T> : GameWindowBase<T> where T : GameMoney2Window<T>
{
    public Transform effectBeginPos;
    public bool transMoneyElseEnergy;
    public Slider slider;
    public Button yes;
    public Text textCost;
    public Text textCostSingle;
    public Text textGot;
    private void Start()
    {
        slider.onValueChanged.AddListener(OnValueChange);
        yes.onClick.AddListener(Yes);
    }
    public override void Show(WindowAniType? effectAni = null)
    {
        base.Show(effectAni);
        FreshInfo();
        // FreshInfo runs before the reset, so the labels are right even when the slider is already
        // at 1 and no change event fires.
        slider.value = 1;
    }
    public void Add()
    {
        // The Slider clamps the value to its min and max, so repeated Add or Reduce presses stop
        // at the ends.
        slider.value++;
    }
    public void Reduce()
    {
        slider.value--;
    }
    public void OnValueChange(float v)
    {
        FreshInfo();
    }
    void FreshInfo()
    {
        int n = (int)slider.value;
        textCost.text = string.Format("使用{0}", n);
        textCostSingle.text = n.ToString();
        if (transMoneyElseEnergy)
        {
            // The cast to ulong comes first, so the product is computed in 64 bits. For example,
            // n=3 with coinValue 20 gives 3*500*20 = 30000, which is then shortened with format
            // "0.0". dLv_coinValue is 1-based, hence the -1.
            textGot.text = "兑换" + NumberT.NumberToShort((ulong)n * 500 * GameConfig.Instance.developDataSet[GameManager.Instance.saveData.dLv_coinValue - 1].coinValue, "0.0");
        }
        else
        {
            textGot.text = "兑换" + (5 * n);
        }
    }
}
public class GameMoney2WindowToEnergy : GameMoney2Window<GameMoney2WindowToEnergy>
{
    public override void Show(WindowAniType? effectAni = null)
    {
        base.Show(effectAni);
        TJGsa.Event("ToPhy");
    }
}
public class GameMoney2WindowToMoney : GameMoney2Window<GameMoney2WindowToMoney>
{
    public override void Show(WindowAniType? effectAni = null)
    {
        base.Show(effectAni);
        TJGsa.Event("ToGold");
    }
}
