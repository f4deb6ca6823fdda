using GameD;
using UnityEngine;

/// <summary>
/// A bullet: the player's bullets deal FireDamage times damageP, gold bullets pay coins on each
/// hit; it is used up once it has taken DestroyAfterHpOver HP (0: the first hit), and dies on the
/// top wall.
/// </summary>
public class Collision_Bullet : CollisionBase
{
    public bool damageFromPlayer;
    public float damageP = 1;
    public float DestroyAfterHpOver;
    public bool moneyShot;

    float hpTaken;
    bool usedUp;

    protected override void OnCollisionEnter2D(Collision2D collision)
    {
        if (usedUp)
            return;
        if (collision.gameObject.tag == "WallU")
        {
            usedUp = true;
            Destroy(gameObject);
            return;
        }
        base.OnCollisionEnter2D(collision);
    }

    protected override void Hit(IFuncHP target)
    {
        var virus = target as VirusCommon;
        if (virus != null)
            virus.HitEffect(transform.position, transform.position - virus.transform.position);

        var hpBefore = target.CurHp;
        ulong baseDamage = damageFromPlayer ? Player.Instance.FireDamage : Damage;
        target.Damage((ulong)Mathf.Ceil(baseDamage * damageP));
        hpTaken += hpBefore - target.CurHp;

        if (moneyShot)
        {
            var gm = GameManager.Instance;
            ulong coins = gm.moneyTotalCurLevel / 100;
            gm.LevelMoneyAddWithEffect(coins > 0 ? coins : 1, SaveData.MoneyEffect.FlyMoney, new SaveData.MoneyChangePara { beginPos = transform.position });
        }

        if (hpTaken >= DestroyAfterHpOver)
        {
            usedUp = true;
            Destroy(gameObject);
        }
    }
}
