/*
 * Missile weapon that sets the shared explosion's damage from paraB[0] and its uniform scale from
 * paraA[0] once per activation, then launches a missile every fireDelta seconds while the player
 * is in Game state and pressing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SecondWeaponMissile : SecondWeaponBase
{
    public float fireDelta = 2f;
    public GameObject bulletPrefab;
    public Transform firePoint;

    public GameObject boomObj;
    public CollisionBase boom;
    
    public override IEnumerator WeaponActiveProcess()
    {
        boom.Damage = (ulong)paraB[0];
        boomObj.transform.localScale = paraA[0] * Vector3.one;
        
        while (true)
        {
            if (Player.Instance.activeState == Player.ActiveState.Game && Player.Instance.keyDown)
            {
                GameAreaEx.CreateObjInGameArea(bulletPrefab, firePoint.position);
            }
            
            yield return new WaitForSeconds(fireDelta);
        }
    }
}
