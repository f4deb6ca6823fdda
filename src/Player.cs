/*
 * Player ship controller: it turns touch or mouse drags into a clamped target point and eases the
 * ship toward it, fires the main gun on a timer while pressed, and runs the level enter, pass and
 * death sequences. activeState decides who moves the ship: in Game, LateUpdate chases rPosGame; in
 * UI, it chases rPosUI; in LoseControl, coroutines such as the pass flight or the death drop move
 * it freely. Press and release edges found in Update go to GamePlayingWindow. The main gun and
 * second weapons fire only in Game state while keyDown is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class Player : SingleMono<Player>, IFuncHP
{
    private Camera cam;
    public Transform wingmanPos;

    [Header("Effect")]
    [SerializeField] private ParticleSystem deathLight;
    
    public ParticleSystem deathBoom;
    public ParticleSystem shield;
    public ParticleSystem beginEnergyCost;
    public ParticleSystem finEnergyReward;
    public ParticleSystem updateBoom;
    public ParticleSystem fireOnAttack;
    public ParticleSystem[] flyNormal;
    public ParticleSystem[] flyFight;
    
    public AudioClip deathBoomV;

    [Header("移动边界距离")]
    public float MoveEdgeDis = 30;
    public float BaseMoveSpeed = 1;
    /// <summary>
    /// Move-speed entries keyed by owner. Start adds this object with BaseMoveSpeed, and LateUpdate
    /// uses TotalValueMultiply, floored at 0.3, as the Game-state speed.
    /// </summary>
    public MultiNumberValue speeds = new MultiNumberValue();
    
    public float slowP = 0.5f;

    public int FireSpeed = 1;
    /// <summary>
    /// When fireSpeedFixed has any entry, its MaxValue replaces the rate; otherwise FireSpeed is
    /// scaled by fireSpeedP.TotalValueMultiply.
    /// </summary>
    public MultiNumberValue fireSpeedP = new MultiNumberValue(5);
    public MultiNumberValue fireSpeedFixed = new MultiNumberValue(5);
    /// <summary>
    /// 攻击间隔的极限
    /// </summary>
    [Header("攻击间隔的极限")]
    public float MiniDelta = 0.2f;

    public ulong FireDamage = 1;

    [Header("同排子弹的间隔")]
    public float offset = 3;
    
    /// <summary>
    /// Created in Start. Its callback shows or hides the shield and adds or removes the shield in
    /// Lock_damage, and Damage ignores hits while Lock_damage has any entry.
    /// </summary>
    public MultiControlSet<object> Lock_shieldOn;
    public List<object> Lock_damage = new List<object>();
    

    /// <summary>
    /// Set by OnTouchDown and cleared by OnTouchUp; the gun, the second weapons and drag movement
    /// act only while it is true.
    /// </summary>
    internal bool keyDown = false;
    private Vector2 keyPosOffset;

    /// <summary>
    /// Pointer screen position from the previous frame, null when nothing is pressed; Update
    /// compares it with the current sample to find press and release edges.
    /// </summary>
    private Vector3? inputPos;

    /// <summary>
    /// Game-area world bounds, with x holding the minimum and y the maximum, shrunk by MoveEdgeDis
    /// in Start.
    /// </summary>
    private Vector2 xRangeWorld, yRangeWorld;

    [Header("Effect")] 
    public float lightDelta = .5f;
    
    public SecondWeaponBase secondWeaponCur;
    /// <summary>
    /// Key for the virus speed entry that freezes viruses during the death show; the same instance
    /// must add and remove it.
    /// </summary>
    private object lockVirusMoveOnDeathAni = new object();

    public override SingleMode singleMode => SingleMode.Replace_Old2New;
    
    public enum ActiveState
    {
        Game,
        UI,
        LoseControl,
    }

    public ActiveState activeState;

    /// <summary>
    /// Non-null for 3 real-time seconds after LevelBegin; inside that window, a release calls
    /// OnTouchUp directly instead of GamePlayingWindow.TouchUp.
    /// </summary>
    public Coroutine LevelBeginPaushCd_ins;
    public void LevelPrepare()
    {
        this.StartCoroutine(LevelPrepareProcess());
    }

    public float passLevelSpeed;

    /// <summary>
    /// Slides the ship from the enter point, at beginPos.x, to beginPos over 0.65 unscaled seconds.
    /// rPosGame is kept in step, so Game-state LateUpdate will not pull the ship back. Lerp clamps
    /// t above 1, so the last frame lands exactly on beginPos.
    /// </summary>
    IEnumerator LevelPrepareProcess()
    {
        float t = 0;
        var posA = (Vector2)GameArea.Instance.PlayerEnterPoint.position;
        posA.x = beginPos.x;
        while (t < 0.65f)
        {
            yield return null;
            t += Time.unscaledDeltaTime;
            rPosGame = this.transform.position = Vector3.Lerp(posA, beginPos, t / 0.65f);
        }
    }

    public void LevelBegin()
    {
        activeState = ActiveState.Game;
        if (secondWeaponCur != null)
        {
            secondWeaponCur?.ActiveWeapon();
        }
        
        // The transform and the Game target both snap to beginPos, so the level starts without
        // easing.
        this.rPosGame = this.transform.position = beginPos;

        var cfg = GameConfig.Instance;
        var saveData = GameManager.Instance.saveData;
        // Upgrade levels are 1-based, so level 1 reads developDataSet[0]; a level of 0 or one past
        // the set's length throws.
        FireSpeed = cfg.developDataSet[saveData.dLv_fireSpeed - 1].fireSpeed;
        FireDamage = cfg.developDataSet[saveData.dLv_fireDamage - 1].fireDamage;
        
        beginEnergyCost.Play();

        LevelBeginPaushCd_ins = StartCoroutine(LevelBeginPaushCd());
    }

    IEnumerator LevelBeginPaushCd()
    {
        yield return new WaitForSecondsRealtime(3);
        LevelBeginPaushCd_ins = null;
    }

    public void LevelEnd()
    {
        // Only a finished game hands the ship to LevelPassProcess and LoseControl; otherwise
        // activeState stays as it was.
        if (GameManager.Instance.gameFin.Value)
        {
            StartCoroutine(LevelPassProcess());
            activeState = ActiveState.LoseControl;
        }

        if (secondWeaponCur != null)
        {
            secondWeaponCur?.DisActiveWeapon();
        }
    }

    public void OpenUIPosMove()
    {
        // Keeps the current x and z and takes only y from PlayerOpenUIPoint.
        var p = transform.position;
        p.y = GameArea.Instance.PlayerOpenUIPoint.position.y;
        rPosUI = p;
    }

    public void CloseUIPosMove()
    {
        rPosUI = beginPos;
    }
    
    /// <summary>
    /// After 1.5 real-time seconds, raises the ship by passLevelSpeed each frame for about one
    /// unscaled second, so the total climb grows with the frame count. LoseControl keeps LateUpdate
    /// from interfering.
    /// </summary>
    IEnumerator LevelPassProcess()
    {
        float t = 0;
        yield return new WaitForSecondsRealtime(1.5f);
        while (t < 1f)
        {
            yield return null;
            t += Time.unscaledDeltaTime;
            transform.position += Vector3.up * passLevelSpeed;
        }
    }
    protected override bool Awake()
    {
        // Recorded before anything moves the ship. It is stored as a Vector2, so every later snap
        // to it sets z to 0.
        beginPos = transform.position;
        return base.Awake();
    }

    Vector2 beginPos;
    Vector3 rPosGame, rPosUI;

    void Start()
    {
        activeState = ActiveState.UI;
        rPosGame = this.transform.position = beginPos;

        Lock_shieldOn = new MultiControlSet<object>(false, b =>
        {
            if (b)
            {
                shield.gameObject.SetActive(true);
                Lock_damage.Add(shield);
            }
            else
            {
                shield.gameObject.SetActive(false);
                Lock_damage.Remove(shield);
            }
        });

        cam = GameArea.Instance.gameCamera;
        xRangeWorld = GameArea.Instance.xRangeWorld;
        yRangeWorld = GameArea.Instance.yRangeWorld;
        xRangeWorld.x += MoveEdgeDis; yRangeWorld.x += MoveEdgeDis;
        xRangeWorld.y -= MoveEdgeDis; yRangeWorld.y -= MoveEdgeDis;
        
        speeds.Add(this, BaseMoveSpeed);
    }

    /// <summary>
    /// Projects the stored inputPos, not the argument, through the game camera and keeps the ship's
    /// own z; inputPos must hold a value when this is called.
    /// </summary>
    Vector3 ScreenToPlayerPos(Vector3 pos)
    {
        var z = this.transform.position.z;
        var v = cam.ScreenToWorldPoint(inputPos.Value);
        return new Vector3(v.x, v.y, z);
    }
    
    private void OnEnable()
    {
        // The fire loop runs while the component is enabled. Disabling stops it along with every
        // other coroutine started here, including the level and death sequences.
        this.StartCoroutine(Attack());
    }

    private void OnDisable()
    {
        StopAllCoroutines();
    }

    public void OnTouchDown()
    {
        // Touch is read first and a held left mouse button overrides it, so the mouse wins when
        // both are present.
        if (Input.touchCount > 0) inputPos = Input.GetTouch(0).position;
        if (Input.GetKey(KeyCode.Mouse0)) inputPos = Input.mousePosition;
        
        keyDown = true;
        if (inputPos.HasValue)
        {
            // Offset from pointer to ship, so a drag moves the ship by the pointer's motion
            // instead of snapping it under the finger. With no pointer, the previous offset is
            // kept.
            keyPosOffset = transform.position - ScreenToPlayerPos(inputPos.Value);
        }
        
        GetComponent<PlayerFly>()?.EnterFight();
    }

    public void OnTouchUp()
    {
        keyDown = false;
        GetComponent<PlayerFly>()?.EnterNormal();
    }

    public void SimulateTouchDown()
    {
        Vector3? mp = null;
        if (Input.touchCount > 0) mp = Input.GetTouch(0).position;
        if (Input.GetKey(KeyCode.Mouse0)) mp = Input.mousePosition;
        // When a pointer is present, storing it here means the next Update sees no new press edge.
        GamePlayingWindow.Instance.TouchDown();
        this.inputPos = mp;
    }

    void Update()
    {
        Vector3? mousePos = null;
        if (Input.touchCount > 0) mousePos = Input.GetTouch(0).position;
        if (Input.GetKey(KeyCode.Mouse0)) mousePos = Input.mousePosition;

        // An edge exists only when pointer presence differs from the last frame: a new press sends
        // TouchDown, and a release sends TouchUp or OnTouchUp, as set out at
        // LevelBeginPaushCd_ins.
        if (mousePos.HasValue != inputPos.HasValue)
        {
            if (mousePos.HasValue)
            {
                GamePlayingWindow.Instance.TouchDown();
            }
            else
            {
                if (LevelBeginPaushCd_ins != null)
                {
                    OnTouchUp();
                }
                else
                {
                    GamePlayingWindow.Instance.TouchUp();
                }
            }
        }

        this.inputPos = mousePos;

        if (activeState != ActiveState.Game) return;
        if (mousePos.HasValue && keyDown)
        {
            // The target is the pointer's world position plus the grab offset, clamped on each
            // axis; with an x range of -70..70, a target x of 85 becomes 70.
            this.rPosGame = ScreenToPlayerPos(mousePos.Value) + (Vector3)keyPosOffset;
            rPosGame.x = Mathf.Clamp(rPosGame.x, xRangeWorld.x, xRangeWorld.y);
            rPosGame.y = Mathf.Clamp(rPosGame.y, yRangeWorld.x, yRangeWorld.y);
        }
    }

    void LateUpdate()
    {
        Vector3 rPos;
        switch (activeState)
        {
            case ActiveState.UI:
                rPos = rPosUI;
                break;
            case ActiveState.Game:
                rPos = rPosGame;
                break;
            // LoseControl leaves the transform entirely to coroutines.
            case ActiveState.LoseControl:
                return;
            default:
                return;
        }

        var distXY = rPos - transform.position;
        // Only x and y steer; the z difference is dropped before normalizing.
        var normalizedDXY =  (Vector2)distXY;
        
        var u = speeds.TotalValueMultiply;
        // Game speed is the speeds total floored at 0.3, so a total of 0.1 still moves 0.3 units
        // per second; UI state uses playerUIMoveSpeed. Both are scaled by deltaTime into a
        // per-frame step.
        var moveSpeed = Time.deltaTime * (activeState == ActiveState.Game ? (u > .3f ? u : .3f) : GameConfig.Instance.playerUIMoveSpeed);
        // When the remaining distance fits in one step, the ship snaps onto the target instead of
        // overshooting it.
        if (Vector2.Distance(transform.localPosition, rPos) > moveSpeed)
            transform.Translate(normalizedDXY.normalized * moveSpeed);
        else
            transform.localPosition = rPos;
    }

    IEnumerator Attack()
    {
        while (true)
        {
            var fS = fireSpeedFixed.Count > 0 ? fireSpeedFixed.MaxValue : FireSpeed * fireSpeedP.TotalValueMultiply ;
            var delta = 1f / fS;
            
            if (activeState == ActiveState.Game)
            {
                int c = 1;
                // Waits shorter than MiniDelta are capped, and the lost rate is made up with more
                // bullets per volley. With MiniDelta 0.2 (5 volleys a second) and fS 12, v is 2
                // and a 2/5 chance adds a third bullet, averaging 2.4 per volley, or 12 per
                // second.
                if (delta < MiniDelta)
                {
                    delta = MiniDelta;
                    var mDelta = 1f / MiniDelta;
                    int v = (int)(fS / mDelta);
                    int yu = Random.Range(0f, 1f) < ((fS % mDelta) / mDelta) ? 1 : 0;
                    c = v + yu;
                }
                
                // The timer keeps running while not pressed, so shots resume on the existing
                // cadence; this wait uses scaled time.
                if (keyDown)
                {
                    CreateBullet(c);
                }
            }

            yield return new WaitForSeconds(delta);
        }
    }

    /// <summary>
    /// Spreads count bullets across a row centred on FirePoint, spaced by offset, and repeats each
    /// bullet from the wingman's FirePoint while it is logged in.
    /// </summary>
    void CreateBullet(int count = 1)
    {
        var aiIns = GamePlayingWindow.Instance.aiIns;
        // Even counts place pairs at ±offset×(0.5 + i/2) with integer division; count 4 gives
        // pairs at ±0.5 and ±1.5 offsets.
        if (count % 2 == 0)
        {
            for (int i = 0; i < count; i += 2)
            {
                
                Vector3 rV = Vector3.right * offset * (0.5f + i / 2);
                CreateBulletAtPos(FirePoint.position, FirePoint.position + rV);
                Vector3 lV = -Vector3.right * offset * (0.5f + i / 2);
                CreateBulletAtPos(FirePoint.position, FirePoint.position + lV);

                if (aiIns != null && aiIns.loginStateOn)
                {
                    CreateBulletAtPos(aiIns.FirePoint.position, aiIns.FirePoint.position + rV);
                    CreateBulletAtPos(aiIns.FirePoint.position, aiIns.FirePoint.position + lV);
                }
            }

            count -= 2;
        }
        else
        {
            // Odd counts put one bullet in the centre, then pairs at ±offset×(1 + i/2); count 3
            // adds ±1 offset, and count 5 also adds ±2.
            CreateBulletAtPos(FirePoint.position, FirePoint.position);
            if (aiIns != null && aiIns.loginStateOn)
            {
                CreateBulletAtPos(aiIns.FirePoint.position, aiIns.FirePoint.position);
            }

            for (int i = 1; i < count; i += 2)
            {
                Vector3 rV = Vector3.right * offset * (1 + i / 2);
                Vector3 lV = -Vector3.right * offset * (1 + i / 2);
                CreateBulletAtPos(FirePoint.position, FirePoint.position + rV);
                CreateBulletAtPos(FirePoint.position, FirePoint.position + lV);
                if (aiIns != null && aiIns.loginStateOn)
                {
                    CreateBulletAtPos(aiIns.FirePoint.position, aiIns.FirePoint.position + rV);
                    CreateBulletAtPos(aiIns.FirePoint.position, aiIns.FirePoint.position + lV);
                }
            }

            count--;
        }
    }

    public Transform FirePoint;
    public GameObject bullet, bulletDamage, bulletGold, bulletDamageGold;
    public GameObject F_bullet, F_bulletDamage, F_bulletGold, F_bulletDamageGold;

    /// <summary>
    /// Picks the prefab from active buffs. Without forceHit, the gold, damage or combined variant
    /// replaces the plain bullet; with forceHit, the F_ set is used, falling back to F_bullet when
    /// neither gold nor damage is active.
    /// </summary>
    GameObject CreateBulletAtPos(Vector3 sPos, Vector3 tPos)
    {
        GameObject bulletPrefab = bullet;
        var w = GamePlayingWindow.Instance;
        if (w.buffProcess_forceHit == null)
        {
            if (w.buffProcess_moneyShot != null && w.buffProcess_fireDamageAdd != null)
            {
                bulletPrefab = bulletDamageGold;
            }
            else if (w.buffProcess_moneyShot != null)
            {
                bulletPrefab = bulletGold;
            }
            else if (w.buffProcess_fireDamageAdd != null)
            {
                bulletPrefab = bulletDamage;
            }
        }
        else
        {
            if (w.buffProcess_moneyShot != null && w.buffProcess_fireDamageAdd != null)
            {
                bulletPrefab = F_bulletDamageGold;
            }
            else if (w.buffProcess_moneyShot != null)
            {
                bulletPrefab = F_bulletGold;
            }
            else if (w.buffProcess_fireDamageAdd != null)
            {
                bulletPrefab = F_bulletDamage;
            }
            else
            {
                bulletPrefab = F_bullet;
            }
        }
        var bulletIns = Instantiate(bulletPrefab);
        bulletIns.gameObject.SetActive(true);
        bulletIns.transform.SetParent(GameArea.Instance.transform);
        // The bullet starts 20% of the way from source to target, and initMove gets the remaining
        // 80%; with offset 3 to the right, it spawns 0.6 across with an initMove of 2.4. A centre
        // bullet has source equal to target and gets a zero initMove.
        sPos = bulletIns.transform.position = Vector3.Lerp(sPos, tPos, .2f);
        bulletIns.GetComponent<Move_Simple>().initMove = tPos - sPos;

        return bulletIns;
    }

    /// <summary>
    /// Any hit accepted here ends the run, whatever v is. LoseControl is set before GameFail, so
    /// later hits return early.
    /// </summary>
    public void Damage(ulong v)
    {
        if (Lock_damage.Count > 0) return;
        
        if (activeState != ActiveState.Game) return;
        
        activeState = ActiveState.LoseControl;
        
        GameManager.Instance.GameFail();
    }
    
    

    public float CurHp => 1f;

    public void Recover(ulong v)
    {
    }

    /// <summary>
    /// Replaces the current second weapon with a copy parented at the ship's origin. The copy is
    /// not armed here; LevelBegin calls ActiveWeapon. A null prefab only removes the old weapon.
    /// </summary>
    public void SetSecondWeapon(SecondWeaponBase weaponPrefab)
    {
        if (secondWeaponCur != null)
        {
            Destroy(secondWeaponCur.gameObject);
        }

        if (weaponPrefab == null) return;

        secondWeaponCur = Instantiate(weaponPrefab, transform);
        secondWeaponCur.gameObject.SetActive(true);
        secondWeaponCur.transform.localPosition = Vector3.zero;
    }

    public void SetSecondWeaponDamage(float[] paraA, float[] paraB)
    {
        // FireBall and Missile read these arrays when their process starts, while FlyPan and Laser
        // read them on every shot, so the first two need them set before activation.
        if(secondWeaponCur == null) return;
        
        secondWeaponCur.paraA = paraA;
        secondWeaponCur.paraB = paraB;
    }


    /// <summary>
    /// Freezes viruses via a speed entry of 0 and blinks the head six times in real time, ending
    /// shown; the lock must be removed by either follow-up method.
    /// </summary>
    public IEnumerator DeathReasonShow()
    {
        // Needs a child named Head with a SpriteRenderer below it.
        var spriteRender = transform.Find("Head").GetComponentInChildren<SpriteRenderer>();
        if(deathLight) deathLight?.Play();
        
        GamePlayingWindow.Instance.virusSpeedEnv.Add(lockVirusMoveOnDeathAni, 0f);
        
        for (int i = 0; i <= 5; i++)
        {
            spriteRender.enabled = i % 2 == 1;
            yield return new WaitForSecondsRealtime(lightDelta);
        }
    }
    
    /// <summary>
    /// Death ending that follows DeathReasonShow: after the sound and 0.38 real-time seconds, it
    /// spawns the explosion, shakes the camera, drops the ship 1000 units, lifts the virus freeze
    /// and sets LoseControl so LateUpdate does not pull the ship back.
    /// </summary>
    public IEnumerator DeathReasonShowDeathProcess()
    {
        if(deathLight) deathLight?.Stop();
        
        GameManager.Instance.PlayAudioClipOneShot(deathBoomV, GameConfig.Instance.Voice_roleDeath);
        yield return new WaitForSecondsRealtime(.38f);
        GameAreaEx.CreateObjInGameArea(deathBoom, transform.position);
        CameraControl.Instance.Shock();
        transform.position += Vector3.down * 1000;
        
        GamePlayingWindow.Instance.virusSpeedEnv.Remove(lockVirusMoveOnDeathAni);
        activeState = ActiveState.LoseControl;
    }

    /// <summary>
    /// Revive ending: stops the light and lifts the virus freeze, but leaves activeState and
    /// position unchanged.
    /// </summary>
    public void DeathReasonShowRelive()
    {
        if(deathLight) deathLight?.Stop();
        GamePlayingWindow.Instance.virusSpeedEnv.Remove(lockVirusMoveOnDeathAni);

    }
}
