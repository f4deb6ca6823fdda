/*
 * Base for secondary weapons: ActiveWeapon starts the subclass's WeaponActiveProcess, and
 * DisActiveWeapon stops every coroutine on this component. Subclasses read paraA and paraB, so
 * these must be filled first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class SecondWeaponBase : MonoBehaviour
{
    private bool activeState = false;

    public float[] paraA;
    public float[] paraB;
    
    public void ActiveWeapon()
    {
        activeState = true;
        
        StartCoroutine(WeaponActiveProcess());
    }

    public virtual void DisActiveWeapon()
    {
        activeState = false;
        
        StopAllCoroutines();
    }

    public virtual IEnumerator WeaponActiveProcess()
    {
        yield break;
    }
}
