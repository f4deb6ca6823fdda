/*
 * While enabled, it clones the bullet template under its parent at firePoint every fireDelta real
 * seconds. Disabling it stops the loop, and enabling it starts the loop again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Player_ani : MonoBehaviour
{
    public GameObject bullet;
    public Transform firePoint;
    public float fireDelta;
    private void Start()
    {
        // Clones are activated explicitly, so hiding the template does not affect them, including
        // the first clone made in OnEnable before Start runs.
        bullet.SetActive(false);
    }
    void OnEnable()
    {
        StopAllCoroutines();
        StartCoroutine(Process());
    }
    private void OnDisable()
    {
        StopAllCoroutines();
    }
    IEnumerator Process()
    {
        while (true)
        {
            var b = GameObject.Instantiate(bullet, transform.parent);
            b.transform.localScale = Vector3.one;
            b.transform.position = firePoint.position;
            b.SetActive(true);
            yield return new WaitForSecondsRealtime(fireDelta);
        }
    }
}
