/*
 * Every fireDelta seconds, while the player is in Game state and pressing, spawns a beam at
 * firePoint, widens its x scale by paraA[0], sets its damage from paraB[0] and destroys it after
 * stillDuring seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SecondWeaponLaser : SecondWeaponBase
{
    public float fireDelta = 2f;
    public float stillDuring = .5f;
    public GameObject bulletPrefab;
    public Transform firePoint;
    public override IEnumerator WeaponActiveProcess()
    {
        while (true)
        {
            if (Player.Instance.activeState == Player.ActiveState.Game && Player.Instance.keyDown)
            {
                var b = GameAreaEx.CreateObjInGameArea(bulletPrefab, firePoint.position, transform);

                b.transform.localScale += Vector3.right * paraA[0];
                b.GetComponentInChildren<Collision_Bullet>().Damage = (ulong)paraB[0];
                
                Destroy(b, stillDuring);
            }
            
            yield return new WaitForSeconds(fireDelta);
        }
    }
}
