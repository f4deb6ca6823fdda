/*
 * Drives one virus enemy. It moves along a normalized direction at a speed made of config values,
 * a slowdown after hits and buff multipliers, and spins as it goes. Side walls bounce it, the
 * bottom wall returns it to the top, and touching the player damages the player. Damage lowers Hp.
 * The killing blow locks further damage, then either splits the virus into smaller copies or drops
 * it, spawns effects, may drop tool items and grants level money. Each LockState list works as a
 * counter: any entry blocks movement or damage. Creater is told about births, deaths and the
 * damage actually dealt.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameD;
using UnityEngine;
using UnityEngine.UI;
public class VirusCommon : MonoBehaviour,IFuncHP
{
    [Flags]
    public enum State
    {
        /// <summary>
        /// Flags enum; All = -1 sets every bit.
        /// </summary>
        None = 0, All = -1, Slow = 1, Fast = 2, Big = 4,
    }

    /// <summary>
    /// Any object added here freezes Update, and removing all of them resumes movement.
    /// </summary>
    public List<object> LockState_Move = new List<object>();

    public AudioClip audioClip;
    public VirusCommon prefab;
    internal Animator ani;

    /// <summary>
    /// Keeps Start from overwriting a direction that was already set, for example by SpliteProcess.
    /// </summary>
    bool moveDirInited = false;

    private State state = State.None;

    public Vector2 TestDir;
    Vector2 moveDir = default;
    public float roP = 1f;
    internal bool inGameArea = false;
    /// <summary>
    /// A 1-based level: SpeedCur and the SizeLevel setter subtract 1 to index virusSizeLevels.
    /// </summary>
    private int sizeLevel = 1;
    public SpriteRenderer srBody;
    internal ulong MaxHP;
    ulong hp;

    public Transform SizeLevelNode;
    internal int sizeLevelOffset;
    /// <summary>
    /// Counts OnCollisionStay2D calls so stay handling runs only every stepNeed-th call; the
    /// counter is shared by all contacts.
    /// </summary>
    int step = 0;
    int stepNeed = 10;
    public Text textHP;
    /// <summary>
    /// Built with 5; the shown code reads only its TotalValueMultiply in SpeedCur.
    /// </summary>
    public MultiNumberValue speedsBuff = new MultiNumberValue(5);
    private void Start()
    {
        ani = GetComponent<Animator>();
        InitMoveDir();
        // The same layer is applied to the sorting group, the body sprite and the HP canvas, so
        // they stack together against other viruses.
        int layer = Creater.Instance.GetLayerAuto();
        GetComponent<UnityEngine.Rendering.SortingGroup>().sortingOrder = layer;
        srBody.sortingOrder = layer;
        GetComponentInChildren<Canvas>().sortingOrder = layer;
    }
    private float MoveSpeedBase => GameConfig.Instance.virusBaseSpeed;
    private void InitMoveDir(int p = 0, bool downElseUp = true, bool forceSet = false)
    {
        if (moveDirInited && !forceSet)
        {
            return;
        }
        moveDirInited = true;
        // p picks the horizontal sign, and 0 means random left or right.
        if (p == 0)
            p = UnityEngine.Random.Range(0, 2) > 0 ? 1 : -1;
        // x is 0.5–1 times p. y is 0.5–1 downward when downElseUp is true and upward otherwise;
        // the result is then normalized.
        var v = new Vector2(UnityEngine.Random.Range(0.5f, 1f) * p, UnityEngine.Random.Range(-0.5f, -1f) * (downElseUp ? 1 : -1));
        SetMoveDir(v.normalized);
    }
    [ContextMenu("Test")]
    void Test()
    {
        SetMoveDir(TestDir);
    }
    public void SetMoveDir(Vector2 dir)
    {
        MoveDir = dir;
    }
    /// <summary>
    /// The setter always normalizes, but code that writes moveDir.y directly bypasses this.
    /// </summary>
    public Vector2 MoveDir { get => moveDir; set { moveDir = value.normalized; } }
    public void Update()
    {
        // Any lock entry stops both movement and spinning.
        if (LockState_Move.Count > 0)
            return;
        // Resetting the HP text's world rotation keeps it upright while the body rotates.
        textHP.transform.rotation = Quaternion.identity;
        transform.Translate(MoveDir * Time.deltaTime * SpeedCur, Space.World);
        // Spin rate and direction follow the horizontal component of the movement.
        transform.Rotate(Vector3.forward * moveDir.x * Time.deltaTime * roP);
    }

    public float SpeedCur
    {
        get
        {
            // Within virusBeHitSlowDuring seconds of the last hit, the speed is multiplied by
            // virusBeHitSlowValue; otherwise by 1.
            float b = Time.time - lastTimeBeHit < GameConfig.Instance.virusBeHitSlowDuring ? GameConfig.Instance.virusBeHitSlowValue : 1f;
            float s = GameConfig.Instance.virusSizeLevels[SizeLevel - 1].speedP;
            return b * s * MoveSpeedBase * speedsBuff.TotalValueMultiply * GamePlayingWindow.Instance.virusSpeedEnv.TotalValueMultiply;
        }
    }
    public ulong Hp
    {
        get { return hp; }
        set
        {
            hp = value;
            // Any exception from formatting or a missing text is swallowed, so Hp is still stored.
            try
            {
                textHP.text = NumberT.NumberToShort(hp);
            }
            catch
            {

            }
        }
    }
    private Color GetColorCur()
    {
        // against is fire damage times fire speed; the colour thresholds are config fractions
        // scaled by it.
        ulong against = Player.Instance.FireDamage * (ulong)Player.Instance.FireSpeed;
        float f = (float)Hp / (float)against;
        Color c, d;
        c = d = Color.white;
        float p = 0;
        var strs = GameConfig.Instance.colorHpStrs;

        // Scans from the last threshold down and stops at the first one f exceeds; if none is
        // exceeded, the colour stays white.
        for (int i = strs.Length - 1; i >= 0; i--)
        {
            if (f > strs[i].playerFireForceP * against)
            {
                d = c = strs[i].color;
                p = 0;
                if (i >= strs.Length - 1)
                {
                    break;
                }
                d = strs[i + 1].color;
                // Example: against 100, thresholds 0.1 and 0.2 (10 and 20), f 15. Entry 0 matches,
                // so p = (15-10)/(20-10) = 0.5, halfway to entry 1's colour.
                p = (f - strs[i].playerFireForceP * against) / (strs[i + 1].playerFireForceP * against - strs[i].playerFireForceP * against);
                break;
            }
        }
        return Color.Lerp(c, d, p);
    }
    public int SizeLevel
    {
        get => sizeLevel; set
        {
            sizeLevel = value;
            // Scale adds sizeLevelOffset and the size environment multiplier, while SpeedCur uses
            // SizeLevel without the offset.
            SizeLevelNode.localScale = Vector3.one * GameConfig.Instance.virusSizeLevels[sizeLevel + sizeLevelOffset - 1].scale * GamePlayingWindow.Instance.virusSizeEnv.TotalValueMultiply;
        }
    }
    private void OnCollisionEnter2D(Collision2D collision)
    {
        var tag = collision.gameObject.tag;
        var w = collision.gameObject.GetComponent<Wall>();
        if (tag == "WallSide")
        {
            if (w != null)
            {
                // Only a virus moving into the wall turns; one born inside it and moving away goes on.
                if (MoveDir.x * w.normal.x < 0)
                    MoveDir = Vector2.Reflect(MoveDir, w.normal);
                // A bounce that leaves less than 0.5 vertical movement is pushed to ±0.5 (exactly
                // 0 becomes -0.5). The vector is not renormalized, so it is longer than 1 until
                // MoveDir is next assigned.
                if (Mathf.Abs(MoveDir.y) < 0.5f)
                {
                    if (moveDir.y > 0)
                        moveDir.y = 0.5f;
                    else
                        moveDir.y = -0.5f;
                }
            }
        }
        else if (tag == "WallD")
        {
            // The bottom wall does not remove the virus; GameArea moves it back to the top.
            GameArea.Instance.ResetVirusToTop(this);
        }
        else if (tag == "Player")
        {
            Player.Instance.Damage(1);
        }
    }
    private void OnCollisionStay2D(Collision2D collision)
    {
        // Runs only every stepNeed-th stay callback and then resets the count.
        step++;
        if (step < stepNeed)
            return;
        step = 0;
        var tag = collision.gameObject.tag;
        var w = collision.gameObject.GetComponent<Wall>();
        if (tag == "WallU")
        {
            if (w != null)
            {
                // Only a virus that has already left the top wall once is re-aimed downward with a
                // fresh random direction; one still entering from above is left alone.
                if (inGameArea)
                {
                    InitMoveDir(0, true, true);
                }
            }
        }
        else if (tag == "WallSide" && w != null)
        {
            if (MoveDir.x * w.normal.x < 0)
                MoveDir = Vector2.Reflect(moveDir, w.normal);
            if (Mathf.Abs(MoveDir.y) < 0.5f)
            {
                if (moveDir.y > 0)
                    moveDir.y = 0.5f;
                else
                    moveDir.y = -0.5f;
            }
        }
    }

    private void OnCollisionExit2D(Collision2D collision)
    {
        var tag = collision.gameObject.tag;
        var w = collision.gameObject.GetComponentInChildren<Wall>();
        if (tag == "WallU")
        {
            if (w != null)
            {
                // Leaving the top wall marks the virus as inside the play area, which enables the
                // re-aim above.
                inGameArea = true;
            }
        }
    }

    void CollisionDetail(string collisionTag, Wall w)
    {
    }
    Coroutine hitEffectCdProcess_ins;
    public void HitEffect(Vector3 pos, Vector3 normal)
    {
        if (LockState_Damage.Count > 0) return;
        // hitEffect spawns at most once per 0.05 s window, while hitEffect2 spawns on every call.
        if (hitEffectCdProcess_ins == null)
        {
            hitEffectCdProcess_ins = StartCoroutine(HitEffectCdProcess());

            var pss = CreateEffect(hitEffect, false);
            pss.transform.position = pos;

            // Turns the effect so its up axis points along the hit normal.
            pss.transform.rotation = Quaternion.LookRotation(Vector3.forward, normal);
        }
        CreateEffect(hitEffect2, false).transform.position = pos;
    }
    public List<IGameFuncExecute> gfes = new List<IGameFuncExecute>();
    /// <summary>
    /// Duplicates are ignored, so one function is stored once however many times it is added.
    /// </summary>
    public void AddGameFunc(IGameFuncExecute f)
    {
        if (!gfes.Contains(f))
            gfes.Add(f);
    }
    private ulong dropMoney;
    /// <summary>
    /// Any assigned value is raised to at least 1; only the never-assigned default can be 0.
    /// </summary>
    internal ulong DropMoney { get => dropMoney; set => dropMoney = value > 0 ? value : 1; }
    private int dropEffectCount;
    internal int DropEffectCount { get => dropEffectCount; set => dropEffectCount = value > 0 ? value : 1; }

    float lastTimeBeHit = 0;


    public List<object> LockState_Damage = new List<object>();
    public List<object> LockState_SkillUse = new List<object>();

    public float CurHp => Hp;
    Coroutine BeHitProcess_ins;
    private IEnumerator BeHitProcess()
    {
        var cfg = GameConfig.Instance;
        var v2_sr = srBody.transform.localScale;
        // The shrink target subtracts virusShrinkRange divided by the node scale, so the visible
        // shrink stays the same at every size level.
        var dv2_sr = -cfg.virusShrinkRange * Vector2.one / SizeLevelNode.localScale.x + (Vector2)v2_sr;
        float t = 0;
        while (t < cfg.virusShrinkDuring)
        {
            yield return null;
            t += Time.deltaTime;
            // The first phase lerps from full scale to the shrunk scale over virusShrinkDuring.
            srBody.transform.localScale = Vector2.Lerp(v2_sr, dv2_sr, t / cfg.virusShrinkDuring);
        }
        t = 0;
        while (t < cfg.virusShrinkDuring2)
        {
            yield return null;
            t += Time.deltaTime;
            // The second phase reverses back to full scale over virusShrinkDuring2; clearing the
            // handle lets the next hit start it again.
            srBody.transform.localScale = Vector2.Lerp(v2_sr, dv2_sr, 1 - (t / cfg.virusShrinkDuring2));
        }
        BeHitProcess_ins = null;
    }
    public void Damage(ulong fireDamage)
    {
        // Once the killing blow adds a lock entry, later hits and their effects are ignored.
        if (LockState_Damage.Count > 0) return;
        if (BeHitProcess_ins == null)
            BeHitProcess_ins = StartCoroutine(BeHitProcess());
        ani.Play("BeHit");
        lastTimeBeHit = Time.time;
        // damageR is the damage actually applied and is capped at the remaining Hp; for example,
        // Hp 30 and a hit of 50 report 30 to Creater.
        ulong damageR = fireDamage;
        if (Hp > fireDamage)
        {
            Hp -= fireDamage;
        }
        else
        {
            damageR = Hp;
            Hp = 0;
            LockState_Damage.Add(new object());
            // Viruses above size level 1 split into smaller copies; level 1 just drops.
            if (SizeLevel > 1)
                Split();
            else
            {
                Drop();
            }
            {
                var gm = GameManager.Instance;
                // A tool item can drop only while the GameManager's drop allowance is positive; a
                // double drop takes 2 from it.
                if (gm.toolItemDropLeft > 0)
                {
                    var gc = GameConfig.Instance;
                    if (UnityEngine.Random.Range(0f, 1f) < gc.toolItemChance)
                    {

                        int dropCount = 1;
                        if (UnityEngine.Random.Range(0f, 1f) < gc.toolItemDoubleChance)
                        {
                            dropCount = 2;
                        }
                        gm.toolItemDropLeft -= dropCount;

                        for (int i = 0; i < dropCount; i++)
                        {
                            var a = GameManager.Instance.saveData.curLevel;
                            // Early levels get the item at level minus 1; beyond that, a random
                            // one. For example, with 10 items, level 3 gives index 2 and level 8
                            // is random.
                            var index = a > gc.toolItems.Length - 4 ? UnityEngine.Random.Range(0, gc.toolItems.Length) : a - 1;
                            GameAreaEx.CreateObjInGameArea(gc.toolItems[index].toolItem, transform.position);
                        }
                    }
                }
            }
            CreateEffect(deathEffect);
            GameManager.Instance.PlayAudioClipOneShot(audioClip, GameConfig.Instance.Voice_virusDeath);
            GameBac.Instance.Shock();
            GameArea.Instance.Shock();
            GameManager.Instance.NativeShock(0.02f);
            // Level money flies from the virus's world position, with the given number of effects.
            if (DropMoney != 0)
            {
                GameManager.Instance.LevelMoneyAddWithEffect(DropMoney, SaveData.MoneyEffect.FlyMoney, new SaveData.MoneyChangePara { beginPos = transform.position, beginPosIsScreenPos = false, effectCount = DropEffectCount });
            }
        }
        onGotDamage?.Invoke();
        // Runs on every accepted hit, killing or not.
        Creater.Instance.VirusGotDamage(damageR);
    }
    public Action onGotDamage;

    Coroutine hitEffectCdProcess2_ins = null;

    IEnumerator HitEffectCdProcess()
    {
        yield return new WaitForSeconds(0.05f);
        hitEffectCdProcess_ins = null;
    }
    IEnumerator HitEffectCdProcess2()
    {
        yield return null;
        hitEffectCdProcess2_ins = null;
    }
    public ParticleSystem hitEffect;
    public ParticleSystem hitEffect2;
    public ParticleSystem deathEffect;

    public Color EffectColor = Color.white;
    public ParticleSystem CreateEffect(ParticleSystem ps, bool setScale = true)
    {
        var pp = Instantiate(ps);
        foreach (ParticleSystem pss in pp.GetComponentsInChildren<ParticleSystem>())
        {
            // Every child system is tinted with EffectColor except those whose name contains
            // "ignore".
            if (!pss.name.Contains("ignore"))
            {
                var a = pss.main;
                a.startColor = EffectColor;
            }
        }
        // Parenting the effect to the virus's parent keeps it alive after the virus is destroyed.
        pp.transform.SetParent(transform.parent);
        pp.transform.position = transform.position;
        if (setScale)
            pp.transform.localScale = SizeLevelNode.localScale;
        pp.gameObject.SetActive(true);
        return pp;
    }
    public void Recover(ulong v)
    {

    }


    internal bool spliteEndDestroy = true;
    internal bool dropEndDestroy = true;

    internal int spliteCount = 2;
    public void Split()
    {
        // Runs on the GameManager, so the coroutine is not tied to this object, which destroys
        // itself inside it.
        GameManager.Instance.StartCoroutine(SpliteProcess());
    }
    public Action onSpliteEnd;
    public Action onDropEnd;
    IEnumerator SpliteProcess()
    {
        for (int i = 0; i < spliteCount; i++)
        {
            VirusCommon v = Instantiate(prefab);
            v.transform.SetParent(Creater.Instance.transform);
            Creater.Instance.VirusBorn(v);
            v.transform.position = transform.position;
            v.transform.rotation = Quaternion.Euler(Vector3.forward * UnityEngine.Random.Range(1, 360));
            int p = 0;
            // The first two children go left and right; any further children get a random side.
            // All of them start moving upward.
            if (i == 0) p = -1;
            else if (i == 1) p = 1;
            v.InitMoveDir(p, false);
            // Children get half the parent's values, rounded up; for example, MaxHP 7 gives each
            // child 4, and DropMoney 1 stays 1.
            v.Hp = v.MaxHP = (ulong)Mathf.Ceil(MaxHP / 2f);
            v.DropMoney = (ulong)Mathf.Ceil(DropMoney / 2f);
            v.DropEffectCount = Mathf.CeilToInt(DropEffectCount / 2f);
            // Each child is one level smaller; a child born at level 1 will drop instead of
            // splitting.
            v.SizeLevel = SizeLevel - 1;
            // Children are marked inside the play area at once, so the top wall re-aims them.
            v.inGameArea = true;
            v.gameObject.SetActive(true);
        }
        onSpliteEnd?.Invoke();
        // The split-end callback runs before destruction, and Creater is told of the death whether
        // or not the object is destroyed.
        if (spliteEndDestroy)
            Destroy(gameObject);

        Creater.Instance.VirusDeath(this);
        yield break;
    }
    void Drop()
    {
        // Same order as a split: callback, optional destroy, then the death report to Creater.
        onDropEnd?.Invoke();
        if (dropEndDestroy)
            Destroy(gameObject);
        Creater.Instance.VirusDeath(this);
    }
}
