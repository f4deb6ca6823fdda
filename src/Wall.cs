using UnityEngine;

/// <summary>
/// A wall of the game area (tagged WallSide, WallU or WallD); what bounces off it reflects on normal.
/// </summary>
public class Wall : MonoBehaviour
{
    public Vector2 normal;
}
