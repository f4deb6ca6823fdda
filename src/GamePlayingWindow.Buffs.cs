/*
 * Timed buffs during play. Each Buff_ method first applies its effect, either by registering a
 * factor keyed by its BuffStr in a player or environment collection, or by spawning a wingman. It
 * then stops that buff's running timer and starts a new BuffProcess. BuffProcess shows the buff
 * icon, drains its fill, and runs an end callback that undoes the effect. Buff_BUG turns on or off
 * a loop that reapplies four buffs every 5 seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class GamePlayingWindow : GameWindowBase<GamePlayingWindow>
{
    [System.Serializable]
    public class BuffStr
    {
        public Image buffUI;
        public float buffDuring;
    }

    [Header("BuffArea")]
    public BuffStr fireSpeedAdd;
    public BuffStr virusSlow;
    public BuffStr moneyShot;
    public BuffStr  fireDamageAdd;
    public BuffStr wingman;
    public BuffStr virusBig;
    public BuffStr playerSlow;
    public BuffStr virusFast;
    public BuffStr forceHit;
    public BuffStr shield;

    public Coroutine buffProcess_fireSpeedAdd;
    public Coroutine buffProcess_virusSlow;
    public Coroutine buffProcess_moneyShot;
    public Coroutine buffProcess_fireDamageAdd;
    public Coroutine buffProcess_wingman;
    public Coroutine buffProcess_virusBig;
    public Coroutine buffProcess_playerSlow;
    public Coroutine buffProcess_virusFast;
    public Coroutine buffProcess_forceHit;
    public Coroutine buffProcess_shield;

    Coroutine Buff_BUG_Process_ins;//会覆盖其他buff子弹 点击开始buff_bug
    /// <summary>
    /// The timer uses scaled time, so the pause slowdown also slows it. For example, with
    /// buffDuring 10 the fill is 0.75 after 2.5 s. The loop ends early if logicOpenState becomes
    /// false. When the coroutine is stopped from outside, the icon stays visible and onBuffEnd is
    /// skipped.
    /// </summary>
    private IEnumerator BuffProcess(BuffStr buff, Action onBuffEnd)
    {
        buff.buffUI.transform.parent.gameObject.SetActive(true);
        float t = 0;
        float during = buff.buffDuring;
        while (t < during && logicOpenState)
        {
            yield return null;
            t += Time.deltaTime;
            buff.buffUI.fillAmount = 1 - t / during;
        }
        buff.buffUI.transform.parent.gameObject.SetActive(false);
        onBuffEnd();
    }

    [ContextMenu("Buff_BUG")]
    public void Buff_BUG()
    {
        // A second call stops the loop. Buffs it already applied keep running until their own
        // timers end.
        if (Buff_BUG_Process_ins!=null)
        {
            StopCoroutine(Buff_BUG_Process_ins);
            Buff_BUG_Process_ins = null;
            return;
        }
        Buff_BUG_Process_ins=StartCoroutine(Buff_BUG_Process());
    }

    IEnumerator Buff_BUG_Process()
    {
        while (true)
        {
            Buff_fireSpeedAdd();
            Buff_fireDamageAdd();
            Buff_wingman();
            Buff_shield();
            yield return new WaitForSeconds(5);
        }
    }

    [ContextMenu("Buff_fireSpeedAdd")]
    public void Buff_fireSpeedAdd()
    {
        // This always uses the entry at index 99, whatever the player's development level.
        Player.Instance.fireSpeedFixed.Add(fireSpeedAdd, GameConfig.Instance.developDataSet[99].fireSpeed);
        if (buffProcess_fireSpeedAdd != null)
        {
            // The stopped timer never runs its end callback. The new timer's callback is the one
            // that removes the entry.
            StopCoroutine(buffProcess_fireSpeedAdd);
        }
        buffProcess_fireSpeedAdd = StartCoroutine(BuffProcess(fireSpeedAdd, () =>
        {
            buffProcess_fireSpeedAdd = null;
            Player.Instance.fireSpeedFixed.Remove(fireSpeedAdd);
        }));
    }

    [ContextMenu("Buff_virusSlow")]
    public void Buff_virusSlow()
    {
        // This assigns through the indexer, unlike the other buffs, which call Add.
        virusSpeedEnv[virusSlow] = 0.2f;
        if (buffProcess_virusSlow != null)
        {
            StopCoroutine(buffProcess_virusSlow);
        }
        buffProcess_virusSlow = StartCoroutine(BuffProcess(virusSlow, () =>
        {
            virusSpeedEnv.Remove(virusSlow);
        }));
    }

    [ContextMenu("Buff_moneyShot")]
    public void Buff_moneyShot()
    {
        // This buff only has a timer and an icon. Its coroutine field is non-null while it runs,
        // so other code can test that field.
        if (buffProcess_moneyShot != null)
        {
            StopCoroutine(buffProcess_moneyShot);
        }
        buffProcess_moneyShot = StartCoroutine(BuffProcess(moneyShot, () =>
        {
            buffProcess_moneyShot = null;
        }));
    }

    [ContextMenu("Buff_fireDamageAdd")]
    public void Buff_fireDamageAdd()
    {
        if (buffProcess_fireDamageAdd != null)
        {
            StopCoroutine(buffProcess_fireDamageAdd);
        }
        buffProcess_fireDamageAdd = StartCoroutine(BuffProcess(fireDamageAdd, () =>
        {
            buffProcess_fireDamageAdd = null;
        }));
    }

    [ContextMenu("Buff_wingman")]
    public void Buff_wingman()
    {
        // An existing wingman is reused and its tStill is reset to -1. The end callback only
        // clears InGameStateOn, so aiIns stays assigned for the next call.
        if (aiIns != null)
        {
            aiIns.tStill = -1;
        }
        else
        {
            aiIns = Instantiate(aiPrefab);
            aiIns.transform.position = aiPrefab.transform.position;
            aiIns.gameObject.SetActive(true);
        }
        if (buffProcess_wingman != null)
        {
            StopCoroutine(buffProcess_wingman);
        }
        buffProcess_wingman = StartCoroutine(BuffProcess(wingman, () =>
        {
            aiIns.InGameStateOn = false;
        }));
    }

    [ContextMenu("Buff_virusBig")]
    public void Buff_virusBig()
    {
        // The self-assignment of SizeLevel exists only to run its setter on every live virus. The
        // same step is repeated after the factor is removed.
        virusSizeEnv.Add(virusBig, 1.5f);
        foreach (var v in Creater.Instance.virusesLive)
        {
            v.SizeLevel = v.SizeLevel;//进行变换
        }
        if (buffProcess_virusBig != null)
        {
            StopCoroutine(buffProcess_virusBig);
        }
        buffProcess_virusBig = StartCoroutine(BuffProcess(virusBig, () =>
        {
            virusSizeEnv.Remove(virusBig);
            foreach (var v in Creater.Instance.virusesLive)
            {
                v.SizeLevel = v.SizeLevel;//进行变换
            }
        }));
    }

    [ContextMenu("Buff_playerSlow")]
    public void Buff_playerSlow()
    {
        // Registers a 0.3 speed factor on the player, keyed by playerSlow, until the timer ends.
        Player.Instance.speeds.Add(playerSlow, 0.3f);
        if (buffProcess_playerSlow != null)
        {
            StopCoroutine(buffProcess_playerSlow);
        }
        buffProcess_playerSlow = StartCoroutine(BuffProcess(playerSlow, () =>
        {
            Player.Instance.speeds.Remove(playerSlow);
        }));
    }

    [ContextMenu("Buff_virusFast")]
    public void Buff_virusFast()
    {
        virusSpeedEnv.Add(virusFast,1.7f);
        if (buffProcess_virusFast != null)
        {
            StopCoroutine(buffProcess_virusFast);
        }
        buffProcess_virusFast = StartCoroutine(BuffProcess(virusFast, () =>
        {
            virusSpeedEnv.Remove(virusFast);
        }));
    }

    [ContextMenu("Buff_forceHit")]
    public void Buff_forceHit()
    {
        if (buffProcess_forceHit != null)
        {
            StopCoroutine(buffProcess_forceHit);
        }
        buffProcess_forceHit = StartCoroutine(BuffProcess(forceHit, () =>
        {
            buffProcess_forceHit = null;
        }));
    }

    [ContextMenu("Buff_shield")]
    public void Buff_shield()
    {
        // GameReliveWindow calls this after a revive.
        Player.Instance.Lock_shieldOn.Add(shield);
        if (buffProcess_shield != null)
        {
            StopCoroutine(buffProcess_shield);
        }
        buffProcess_shield = StartCoroutine(BuffProcess(shield, () =>
        {
            Player.Instance.Lock_shieldOn.Remove(shield);
        }));
    }
}
