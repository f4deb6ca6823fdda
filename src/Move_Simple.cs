using UnityEngine;

/// <summary>
/// Flies up at speed in world space; initMove adds its own velocity (the side bullets' spread).
/// </summary>
public class Move_Simple : MonoBehaviour
{
    public Vector3 initMove;
    public float speed;

    void Update()
    {
        transform.Translate((Vector3.up * speed + initMove) * Time.deltaTime, Space.World);
    }
}
