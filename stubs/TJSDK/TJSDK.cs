// Stand-in for the vendor's ads / analytics / purchase / config / rate / promo SDK (ad and billing
// services are not rebuilt). Analytics go to the log; a rewarded ad answers 没有广告 and a purchase
// 不发奖励 unless a test's own call sets rewardAnswer / purchaseAnswer; the config says ads are open and
// no cross-promotion icon is ready.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TJ.DevKit
{
    public enum EventType
    {
        发放奖励,
        不发奖励,
        没有广告,
        关闭,
    }

    /// <summary>
    /// Callbacks of one SDK request, keyed by the event that answers it.
    /// </summary>
    public class CallbackSet<TEvent>
    {
        readonly List<KeyValuePair<TEvent, Delegate>> callbacks = new List<KeyValuePair<TEvent, Delegate>>();

        public void Add(TEvent e, Action action)
        {
            callbacks.Add(new KeyValuePair<TEvent, Delegate>(e, action));
        }

        public void Add<T>(TEvent e, Action<T> action)
        {
            callbacks.Add(new KeyValuePair<TEvent, Delegate>(e, action));
        }

        internal void Fire(TEvent e, object arg = null)
        {
            foreach (var c in callbacks.ToArray())
            {
                if (!EqualityComparer<TEvent>.Default.Equals(c.Key, e))
                    continue;
                if (c.Value is Action a)
                    a();
                else
                    c.Value.DynamicInvoke(arg);
            }
        }
    }
}

namespace VELMENEX.DevKit
{
    public enum EventType
    {
        发放奖励,
        不发奖励,
        结束,
    }

    public class TJSDKBase
    {
        public static readonly TJSDKBase Instance = new TJSDKBase();

        public void Setup()
        {
            TJDK.GO = true;
            Debug.Log("[TJSDK] setup");
        }
    }

    public static class TJDK
    {
        /// <summary>
        /// True once the SDK has been set up.
        /// </summary>
        public static bool GO;
    }
}

namespace VELMENEX.DM
{
    public class Product
    {
        public string id;
        public string name;

        public static readonly Product _ruby3 = new Product { id = "0", name = "_ruby3" };
        public static readonly Product _ruby5 = new Product { id = "1", name = "_ruby5" };
        public static readonly Product _ruby10 = new Product { id = "2", name = "_ruby10" };
        public static readonly Product _ruby20 = new Product { id = "3", name = "_ruby20" };
        public static readonly Product _vip3 = new Product { id = "0", name = "_vip3" };
        public static readonly Product _vip7 = new Product { id = "1", name = "_vip7" };
        public static readonly Product _vip30 = new Product { id = "2", name = "_vip30" };
        public static readonly Product _Day1 = new Product { id = "0", name = "_Day1" };
    }
}

namespace VELMENEX.SDK.redsystem
{
    /// <summary>
    /// The vendor's cross-promotion board.
    /// </summary>
    public class ChannelPromo3 : MonoBehaviour
    {
        public void HideBoard()
        {
            gameObject.SetActive(false);
        }
    }
}

namespace BelviNia.Rate
{
    public static class RateApp
    {
        public enum Channel
        {
            unknown, taptap, haoyou, baidu, oppo, vivo, lenovo, xiaomi, qihoo, m4399, meizu, huawei, jiuyou, yyb,
        }

        /// <summary>
        /// Opens the game's page in the channel's app store (here: written to the log).
        /// </summary>
        public static void Open(Channel channel)
        {
            Debug.Log("[RateApp] open store page: " + channel);
        }
    }
}

namespace BelviNia.TJAndroid.TJMiniAd
{
    public enum ADTYPE
    {
        icon,
    }

    public class TJDataItem
    {
        public Sprite iconSprite;
        public string url;
    }

    public static class TJCfg
    {
        public enum ModuleType
        {
            hutui,
        }

        public static bool adOpen = true;
        public static readonly HashSet<ModuleType> modulesOn = new HashSet<ModuleType> { ModuleType.hutui };

        public static bool GetModuleState(ModuleType type)
        {
            return modulesOn.Contains(type);
        }

        /// <summary>
        /// The online config is already here in the stand-in, so the callback runs once, at once.
        /// </summary>
        public static void WaitForData(Action onData)
        {
            onData();
        }
    }

    /// <summary>
    /// The cross-promotion icon service; it has no icon ready unless one is handed in.
    /// </summary>
    public class TJMain
    {
        public static readonly TJMain Instance = new TJMain();
        public TJDataItem readyIcon;

        public bool isIconReady()
        {
            return readyIcon != null;
        }

        public TJDataItem GetIconData()
        {
            return readyIcon;
        }

        public void ShowIconEvent()
        {
            TJGsa.Event("IconShow");
        }

        public void FreshAdData(ADTYPE type)
        {
            Debug.Log("[TJMain] refresh " + type);
        }

        public void FreshIcon()
        {
            readyIcon = null;
        }

        public void OpenIconUrl(TJDataItem item)
        {
            Debug.Log("[TJMain] open " + item?.url);
        }
    }

    public static class TJApp
    {
        public static string channel = "";

        public static void Quit()
        {
            Application.Quit();
        }
    }
}

public static class TJGsa
{
    public class Param
    {
        public string id;
        public Dictionary<string, string> dic = new Dictionary<string, string>();
        public float amount;
        public float price;
        public int source;
        public float coin;

        public override string ToString()
        {
            var s = "id=" + id;
            foreach (var kv in dic)
                s += " " + kv.Key + "=" + kv.Value;
            if (amount != 0) s += " amount=" + amount;
            if (price != 0) s += " price=" + price;
            if (source != 0) s += " source=" + source;
            if (coin != 0) s += " coin=" + coin;
            return s;
        }
    }

    static void Log(string kind, object what)
    {
        Debug.Log("[TJGsa] " + kind + " " + what);
    }

    public static void Event(string id) { Log("Event", id); }
    public static void Event(Param p) { Log("Event", p); }
    public static void LevelStart(Param p) { Log("LevelStart", p); }
    public static void LevelFinish(Param p) { Log("LevelFinish", p); }
    public static void LevelFail(Param p) { Log("LevelFail", p); }
    public static void Use(Param p) { Log("Use", p); }
    public static void Bonus(Param p) { Log("Bonus", p); }
}

public static class TJAds
{
    public enum Tag
    {
        channel,
    }

    public class Param
    {
        public TJ.DevKit.CallbackSet<TJ.DevKit.EventType> cbi = new TJ.DevKit.CallbackSet<TJ.DevKit.EventType>();
        public bool extraAd;
    }

    /// <summary>
    /// True when the player has bought the ad-free option; nothing here buys it.
    /// </summary>
    public static bool freeAd;
    public static readonly List<Tag> tags = new List<Tag>();

    /// <summary>
    /// How the next rewarded ads end. No ad service is here, so 没有广告 unless a test sets it.
    /// </summary>
    public static TJ.DevKit.EventType rewardAnswer = TJ.DevKit.EventType.没有广告;

    public static void ShowReward(Param p)
    {
        Debug.Log("[TJAds] rewarded ad: " + rewardAnswer);
        p.cbi.Fire(rewardAnswer);
        if (rewardAnswer != TJ.DevKit.EventType.没有广告)
            p.cbi.Fire(TJ.DevKit.EventType.关闭);
    }
}

public static class TJIap
{
    public class Param
    {
        public VELMENEX.DM.Product product;
        public TJ.DevKit.CallbackSet<VELMENEX.DevKit.EventType> cbi = new TJ.DevKit.CallbackSet<VELMENEX.DevKit.EventType>();
    }

    /// <summary>
    /// How purchases end. No billing service is here, so 不发奖励 unless a test sets it.
    /// </summary>
    public static VELMENEX.DevKit.EventType purchaseAnswer = VELMENEX.DevKit.EventType.不发奖励;

    /// <summary>
    /// Paid purchases whose reward was not given yet; empty unless a test adds one.
    /// </summary>
    public static readonly List<Param> pending = new List<Param>();

    public static void Purchase(Param p)
    {
        Debug.Log("[TJIap] purchase " + p.product?.name + ": " + purchaseAnswer);
        p.cbi.Fire(purchaseAnswer);
    }

    public static void QueryAll(Param p)
    {
        p.cbi.Fire(VELMENEX.DevKit.EventType.结束, new List<Param>(pending));
    }

    public static void Consume(Param p)
    {
        pending.Remove(p);
    }
}
