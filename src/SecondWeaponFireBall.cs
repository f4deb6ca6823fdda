/*
 * Animator-driven fireball weapon that fires from left and right points; FireL and FireR spawn a
 * fireball only while the player is in Game state and pressing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SecondWeaponFireBall : SecondWeaponBase
{
    public float fireDelta = .5f;
    public CollisionBase boomPrefab;
    
    public GameObject bulletFireBall;
    public Transform FirePointL;
    public Transform FirePointR;

    public override IEnumerator WeaponActiveProcess()
    {
        // Damage from paraB[0] and animation speed from paraA[0] are applied once per activation.
        // The right loop starts first and the left loop follows half of fireDelta later, so the
        // two sides alternate.
        boomPrefab.Damage = (ulong)paraB[0];

        var ani = GetComponent<Animator>();
        ani.speed = paraA[0];
        ani.Play("FireLoopR");
        yield return new WaitForSeconds(fireDelta / 2);
        ani.Play("FireLoopL");
    }

    public override void DisActiveWeapon()
    {
        base.DisActiveWeapon();
        
        var ani = GetComponent<Animator>();
        // Switches layers 0 and 1 to the Null state after the coroutines stop.
        ani.Play("Null", 0);
        ani.Play("Null", 1);
    }
    
    public void FireL()
    {
        if (Player.Instance.activeState == Player.ActiveState.Game && Player.Instance.keyDown)
        {
            GameAreaEx.CreateObjInGameArea(bulletFireBall, FirePointL.position);
        }
    }
    
    public void FireR()
    {
        if (Player.Instance.activeState == Player.ActiveState.Game && Player.Instance.keyDown)
        {
            GameAreaEx.CreateObjInGameArea(bulletFireBall, FirePointR.position);
        }
    }
}
