/*
 * Extension helpers set a single world axis of a Transform and clone template objects into the
 * play area. GameArea turns the camera's screen corners into a world rectangle in Awake. It then
 * places the side, top and bottom walls around that rectangle and stores a spawn segment above its
 * top edge. Other code uses the stored ranges, for example ResetVirusToTop.
 */
using DG.Tweening;
using UnityEngine;
public static class GameAreaEx
{
    /// <summary>
    /// Transform.position returns a Vector3 by value, so the code edits a copy and assigns it back.
    /// Writing to self.position.x directly would not compile.
    /// </summary>
    public static void SetPostionX(this Transform self,float v)
    {
        var pos = self.position;
        pos.x = v;
        self.position = pos;
    }
    public static void SetPostionY(this Transform self, float v)
    {
        var pos = self.position;
        pos.y = v;
        self.position = pos;
    }
    public static void SetPostionZ(this Transform self, float v)
    {
        var pos = self.position;
        pos.z = v;
        self.position = pos;
    }
    public static GameObject CreateObjInGameArea(this Component self,Vector3 pos, Transform parent = null)
    {
        return self.gameObject.CreateObjInGameArea(pos, parent);
    }
    public static GameObject CreateObjInGameArea(this GameObject self, Vector3 pos, Transform parent = null)
    {
        // With no parent given, the clone is placed under the GameArea singleton. The clone is
        // then moved to the world position and activated, so an inactive template still yields an
        // active copy.
        var res = GameObject.Instantiate(self, parent == null ? GameArea.Instance.transform : parent);
        res.transform.position = pos;
        res.SetActive(true);
        return res;
    }
    /// <summary>
    /// A call with only a position picks this overload, because C# prefers a candidate that needs
    /// no omitted optional arguments.
    /// </summary>
    public static GameObject CreateObjInGameArea(this Component self, Vector3 pos)
    {
        return self.gameObject.CreateObjInGameArea(pos, null);
    }
}
public class GameArea : SingleMono<GameArea>
{
    public Camera gameCamera;
    [Header("PlayerEnterPoint")]
    public Transform PlayerEnterPoint;
    public Transform PlayerOpenUIPoint;
    public Transform sideWallL;
    public Transform sideWallR;
    public Transform WallU;
    public Transform WallD;
    public float wallDOffset;
    /// <summary>
    /// In both ranges, x holds the lower bound and y the upper bound. They are filled only in
    /// Awake.
    /// </summary>
    internal Vector2 xRangeWorld;
    internal Vector2 yRangeWorld;
    internal Vector2 insVirusRangeA;
    internal Vector2 insVirusRangeB;
    public float InsRangeShrink = 0.2f;
    public float InsRangeAddY = 1f;
    public float sideWallOffset = 0.2f;
    internal Animator ani;
    public override SingleMode singleMode { get { return SingleMode.Replace_Old2New; } }
    public void Shock()
    {
        var config = GameConfig.Instance;
        transform.DOShakePosition(config.Shock_during, config.Shock_strength, config.Shock_force).OnComplete(() =>
        {
            // Returns to the local origin rather than to a recorded position.
            transform.localPosition = Vector3.zero;
        });
    }
    protected override bool Awake()
    {
        if (!base.Awake())
            return false;
        // The bottom-left and top-right screen corners become world points. If the view spans -3
        // to 3 horizontally, xRangeWorld is (-3, 3).
        var bl = gameCamera.ScreenToWorldPoint(Vector3.zero);
        var tr = gameCamera.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height));
        xRangeWorld = new Vector2(bl.x, tr.x);
        yRangeWorld = new Vector2(bl.y, tr.y);
        // The spawn segment sits InsRangeAddY above the top edge and is inset by InsRangeShrink at
        // each side. With x range (-3, 3), top 5 and the defaults, it runs from (-2.8, 6) to (2.8,
        // 6).
        insVirusRangeA = new Vector2(xRangeWorld.x + InsRangeShrink, yRangeWorld.y + InsRangeAddY);
        insVirusRangeB = new Vector2(xRangeWorld.y - InsRangeShrink, yRangeWorld.y + InsRangeAddY);

        // The side walls sit sideWallOffset outside the visible edges. The bottom wall is moved up
        // by wallDOffset, and the top wall sits exactly on the top edge.
        sideWallL.SetPostionX(xRangeWorld.x - sideWallOffset);
        sideWallR.SetPostionX(xRangeWorld.y + sideWallOffset);
        WallD.SetPostionY(yRangeWorld.x + wallDOffset);
        WallU.SetPostionY(yRangeWorld.y);
        
        ani= GetComponent<Animator>();
        

        return true;
    }
    public void ResetVirusToTop(VirusCommon virus)
    {
 
        // Places the virus one unit above the visible top, keeping its x and z, and marks it as
        // back inside the area.
        virus.transform.SetPostionY(yRangeWorld.y + 1f);
        virus.inGameArea = true;
    }

    void OnDrawGizmosSelected()
    {

        // The segment ends are set only in Awake, so outside play mode this draws a zero-length
        // line at the origin.
        Gizmos.DrawLine(insVirusRangeA,insVirusRangeB);

    }
}
