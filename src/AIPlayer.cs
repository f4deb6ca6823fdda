using System.Collections;
using UnityEngine;

/// <summary>
/// The wingman: flies to Player.wingmanPos and fires with the player while loginStateOn; leaves
/// when InGameStateOn is set false.
/// </summary>
public class AIPlayer : MonoBehaviour
{
    public Transform FirePoint;
    /// <summary>
    /// Seconds spent beside the player; a negative value (a new wingman buff) calls a leaving
    /// wingman back.
    /// </summary>
    public float tStill;
    public bool loginStateOn;

    const float moveDuring = 0.5f;

    /// <summary>
    /// Null until the first order; one given before Start holds.
    /// </summary>
    bool? inGameState;
    public bool InGameStateOn
    {
        get => inGameState == true;
        set
        {
            if (inGameState == value)
                return;
            inGameState = value;
            loginStateOn = false;
            StopAllCoroutines();
            StartCoroutine(value ? JoinProcess() : LeaveProcess());
        }
    }

    void Start()
    {
        if (inGameState == null)
            InGameStateOn = true;
    }

    void Update()
    {
        if (tStill < 0)
        {
            tStill = 0;
            InGameStateOn = true;
        }
        else if (loginStateOn)
        {
            tStill += Time.deltaTime;
        }
    }

    void LateUpdate()
    {
        if (loginStateOn)
            transform.position = Player.Instance.wingmanPos.position;
    }

    IEnumerator JoinProcess()
    {
        var from = transform.position;
        float t = 0;
        while (t < moveDuring)
        {
            yield return null;
            t += Time.deltaTime;
            transform.position = Vector3.Lerp(from, Player.Instance.wingmanPos.position, t / moveDuring);
        }
        loginStateOn = true;
    }

    IEnumerator LeaveProcess()
    {
        var from = transform.position;
        var to = from;
        // Off the top of the screen.
        var yRange = GameArea.Instance.yRangeWorld;
        to.y = yRange.y + (yRange.y - yRange.x) * 0.2f;
        float t = 0;
        while (t < moveDuring)
        {
            yield return null;
            t += Time.deltaTime;
            transform.position = Vector3.Lerp(from, to, t / moveDuring);
        }
        Destroy(gameObject);
    }
}
