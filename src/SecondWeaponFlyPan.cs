/*
 * Every fireDelta seconds, while the player is in Game state and pressing, spawns one projectile
 * per fire point, scales it by paraA[0] and sets its DestroyAfterHpOver from paraB[0]; the wait
 * keeps running when not firing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SecondWeaponFlyPan : SecondWeaponBase
{
    public float fireDelta = 2f;
    public GameObject bulletPrefab;
    public Transform[] firePoints;
    
    public override IEnumerator WeaponActiveProcess()
    {
        while (true)
        {
            if (Player.Instance.activeState == Player.ActiveState.Game && Player.Instance.keyDown)
            {
                foreach (var fp in firePoints)
                {
                    var b = GameAreaEx.CreateObjInGameArea(bulletPrefab, fp.position);
                    
                    b.transform.localScale *= paraA[0];
                    b.GetComponent<Collision_Bullet>().DestroyAfterHpOver = paraB[0];
                }
            }
            
            yield return new WaitForSeconds(fireDelta);
        }
    }
}
