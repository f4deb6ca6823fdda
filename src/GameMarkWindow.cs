using BelviNia.Rate;

/// <summary>
/// The rating prompt; rating opens the store page of the channel.
/// </summary>
public class GameMarkWindow : GameWindowBase<GameMarkWindow>
{
    protected override bool MainGroupManaged => false;

    /// <summary>
    /// Parameterless for Invoke.
    /// </summary>
    public void Show()
    {
        base.Show();
    }

    public void Mark()
    {
        var gm = GameManager.Instance;
        gm.saveData.marked = true;
        gm.saveData.Save();
        RateApp.Open(gm.markChannel);
        Close();
    }

    public void Later()
    {
        Close();
    }
}
