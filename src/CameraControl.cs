/*
 * Shakes this object with a DOTween shake, but only when the saved shake setting is on. When the
 * shake ends, it writes back the position recorded in Start.
 */
using DG.Tweening;
using UnityEngine;
public class CameraControl : SingleMono<CameraControl>
{
    public Vector3 shockForce;
    Vector3 sPos;
    public float during = 1.5f;
    public int Force = 10;
    public override SingleMode singleMode { get { return SingleMode.Replace_Old2New; } }
    void Start()
    {
        sPos = transform.position;

    }
    public void Shock()
    {

        if (GameManager.Instance.saveData.ShakeOn)
        {
            Debug.LogError("sss");
            transform.DOShakePosition(during, shockForce, Force).OnComplete(() =>
            {
                transform.localPosition = sPos;
            });
        }
    }
}
