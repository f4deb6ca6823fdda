using UnityEngine;

/// <summary>
/// Deals Damage to what it touches that has HP, except the player.
/// </summary>
public class CollisionBase : MonoBehaviour
{
    public ulong Damage;

    protected virtual void OnCollisionEnter2D(Collision2D collision)
    {
        var target = collision.gameObject.GetComponent<IFuncHP>();
        // The player has HP too, but only viruses take hits; dying ones are left alone.
        if (target == null || target is Player || target.CurHp <= 0)
            return;
        Hit(target);
    }

    protected virtual void Hit(IFuncHP target)
    {
        target.Damage(Damage);
    }
}
