/*
 * Moves the bullet along its local up axis using unscaled time, so it keeps speed when time is
 * slowed, and destroys it only when it hits a UI-layer collider.
 */
using UnityEngine;

public class Bullet_ani : MonoBehaviour
{
    public float speed;
    private void Update()
    {
        transform.Translate(Vector3.up * Time.unscaledDeltaTime * speed);
    }
    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.gameObject.layer != LayerMask.NameToLayer("UI"))
        {
            return;
        }
        Destroy(gameObject);
    }
}
