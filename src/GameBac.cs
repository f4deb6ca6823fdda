/*
 * Shakes this object with DOTween using GameConfig's shock settings, then snaps its local position
 * to zero, so it must rest at its local origin.
 */
using DG.Tweening;
using UnityEngine;

public class GameBac : SingleMono<GameBac>
{
    private Animator ani;
    public override SingleMode singleMode => SingleMode.Replace_Old2New;

    void Start()
    {
        ani = GetComponent<Animator>();
    }

    public void Shock()
    {
        var cfg = GameConfig.Instance;
        transform.DOShakePosition(cfg.Shock_during, cfg.Shock_strengthBac, cfg.Shock_force)
            .OnComplete(() =>
            {
                transform.localPosition = Vector3.zero;
            });
    }
}
