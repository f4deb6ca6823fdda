using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Spawns the level's viruses on the GameArea spawn line, parents and tracks them, reports the
/// level's progress and passes the level when the last one dies.
/// </summary>
public class Creater : SingleMono<Creater>
{
    public VirusCommon virusPrefab;
    /// <summary>
    /// Seconds between two spawns.
    /// </summary>
    public float bornDelta = 1;

    public List<VirusCommon> virusesLive { get; } = new List<VirusCommon>();

    int layerAuto;
    bool levelOn;
    int bornLeft;
    ulong hpTotal, hpLeft;
    Coroutine bornProcess_ins;

    public void LevelBegin()
    {
        if (bornProcess_ins != null)
            StopCoroutine(bornProcess_ins);
        // Leftovers of the previous level.
        foreach (var v in virusesLive)
        {
            if (v)
                Destroy(v.gameObject);
        }
        virusesLive.Clear();

        var cfg = GameConfig.Instance;
        var sd = GameManager.Instance.saveData;
        var row = cfg.levelDataSet[sd.curLevel - 1];
        int count = row.coinDropCount;
        var bornHp = new ulong[count];
        var bornSize = new int[count];
        int sizeTotal = 0;
        hpTotal = 0;
        for (int i = 0; i < count; i++)
        {
            bornSize[i] = Random.Range(1, cfg.virusSizeLevels.Length + 1);
            // HP rises from hpPara to hpPara + hpPara2 over the level.
            var hp = (row.hpPara + row.hpPara2 * i / count) * cfg.virusSizeLevels[bornSize[i] - 1].cost * sd.HardLvOffsetHP;
            bornHp[i] = (ulong)Mathf.Max(1, Mathf.Ceil(hp));
            hpTotal += HpWithChildren(bornHp[i], bornSize[i]);
            sizeTotal += bornSize[i];
        }
        hpLeft = hpTotal;
        bornLeft = count;
        levelOn = true;
        bornProcess_ins = StartCoroutine(BornProcess(bornHp, bornSize, sizeTotal, row.coinDropCountEffect));
    }

    /// <summary>
    /// HP of a virus and of all it splits into, halved (rounded up) at each split.
    /// </summary>
    ulong HpWithChildren(ulong hp, int sizeLevel)
    {
        if (sizeLevel <= 1)
            return hp;
        return hp + (ulong)virusPrefab.spliteCount * HpWithChildren((ulong)Mathf.Ceil(hp / 2f), sizeLevel - 1);
    }

    IEnumerator BornProcess(ulong[] bornHp, int[] bornSize, int sizeTotal, int effectTotal)
    {
        // GameBegin sets the level's coin total after LevelBegin returns.
        yield return null;
        var gm = GameManager.Instance;
        var area = GameArea.Instance;
        // A virus pays its DropMoney at its death and each split child half of it, so a size n
        // virus pays about n shares.
        ulong money = gm.moneyTotalCurLevel / (ulong)Mathf.Max(1, sizeTotal);
        int effects = effectTotal / Mathf.Max(1, sizeTotal);
        for (int i = 0; i < bornHp.Length; i++)
        {
            // No spawning while the player is dying or waiting for a relive.
            while (Player.Instance.activeState != Player.ActiveState.Game)
                yield return null;
            var v = Instantiate(virusPrefab, transform);
            v.transform.position = Vector2.Lerp(area.insVirusRangeA, area.insVirusRangeB, Random.Range(0f, 1f));
            v.Hp = v.MaxHP = bornHp[i];
            v.SizeLevel = bornSize[i];
            v.DropMoney = money;
            v.DropEffectCount = effects;
            bornLeft--;
            VirusBorn(v);
            v.gameObject.SetActive(true);
            yield return new WaitForSeconds(bornDelta);
        }
        bornProcess_ins = null;
    }

    void Update()
    {
        // Checked here rather than on the death itself, so a level cleared while the player was
        // dying passes after the relive.
        if (levelOn && bornLeft == 0 && virusesLive.Count == 0
            && Player.Instance.activeState == Player.ActiveState.Game)
        {
            levelOn = false;
            GameManager.Instance.GamePass();
        }
    }

    /// <summary>
    /// Sorting order for a new virus, so the newer one draws on top.
    /// </summary>
    public int GetLayerAuto()
    {
        layerAuto = layerAuto % 30000 + 1;
        return layerAuto;
    }

    public void VirusBorn(VirusCommon v)
    {
        virusesLive.Add(v);
    }

    public void VirusDeath(VirusCommon v)
    {
        virusesLive.Remove(v);
    }

    public void VirusGotDamage(ulong damage)
    {
        hpLeft -= damage < hpLeft ? damage : hpLeft;
        if (hpTotal > 0)
            GamePlayingWindow.Instance.FreshLevelProcess((float)hpLeft / hpTotal);
    }
}
