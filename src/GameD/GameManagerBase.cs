/*
 * Holds the persisted player state and the base game manager singleton. SaveData is written with
 * JsonUtility under one PlayerPrefs key; its voice and shake setters log an event, save and raise
 * a change event, while the currency setters and AddWithEffect methods notify listeners with an
 * amount and effect flags but do not save. GameManagerBase loads that save in Awake and creates a
 * new one when the key is absent; Start then derives the login streak from the stored timestamps.
 * It also decides whether the ad button is visible, maps the channel string to a rating channel,
 * and limits vibration to one call per frame. Small components and extensions read GameManager
 * flags to hide objects or gate audio.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BelviNia.TJAndroid.TJMiniAd;
using BelviNia.Rate;
using UnityEngine;

namespace GameD
{
    /// <summary>
    /// 本地数据结构
    /// </summary>
    [System.Serializable]
    public class SaveData
    {
        [SerializeField] bool voiceOn;
        /// <summary>
        /// Order inside the setter: store the value, log an "on"/"off" event, save the whole
        /// object, then invoke VoiceChange.
        /// </summary>
        public bool VoiceOn { get => voiceOn; set { voiceOn = value; TJGsa.Event(new TJGsa.Param { id = "voice", dic = { { "state", value ? "on" : "off" } } }); Save(); VoiceChange(); } }
        public event Action VoiceChange;

        [SerializeField] bool shakeOn;
        public bool ShakeOn { get => shakeOn; set { shakeOn = value; TJGsa.Event(new TJGsa.Param { id = "shake", dic = { { "state", value ? "on" : "off" } } }); Save(); ShockChange(); } }
        public event Action ShockChange;

        [SerializeField] ulong money;
        public ulong Money
        {
            get => money;
            set
            {
                // The change is computed before the field is overwritten, so listeners get the
                // amount, not the total: going from 100 to 150 sends 50.
                ulong m = value - money;
                money = value;
                MoneyChange?.Invoke(m, MoneyEffect.NoCommonEffect, new MoneyChangePara());
            }
        }
        /// <summary>
        /// Adds straight to the field without passing through the setter, and forwards the caller's
        /// effect flags. When paras is null, a fresh MoneyChangePara with effectCount 1 is sent
        /// instead.
        /// </summary>
        public void MoneyAddWithEffect(ulong v, MoneyEffect effect = MoneyEffect.Default, MoneyChangePara paras = null)
        {
            money += v;
            MoneyChange?.Invoke(v, effect, paras != null ? paras : new MoneyChangePara());
        }

        [SerializeField] ulong money2;
        public ulong Money2
        {
            get => money2;
            set
            {
                ulong m = value - money2;
                money2 = value;
                Money2Change?.Invoke(m, MoneyEffect.NoCommonEffect, new MoneyChangePara());
            }
        }

        public void Money2AddWithEffect(ulong v, MoneyEffect effect = MoneyEffect.Default, MoneyChangePara paras = null)
        {
            money2 += v;
            Money2Change?.Invoke(v, effect, paras != null ? paras : new MoneyChangePara());
        }

        [SerializeField] float energy;
        public float Energy
        {
            get => energy;
            set
            {
                ulong m = (ulong)(value - energy);
                // Only increases are capped. With MaxEnergy 30, setting 40 from 25 stores 30.
                // Setting 40 from 35 returns early, with no change and no event. Decreases are
                // always applied.
                if (value > energy)
                {
                    if (energy > GameConfig.Instance.MaxEnergy)
                        return;
                    else if (value > GameConfig.Instance.MaxEnergy)
                        value = GameConfig.Instance.MaxEnergy;
                }
                energy = value;
                EnergyChange?.Invoke(m, MoneyEffect.NoCommonEffect, new MoneyChangePara());
            }
        }

        public void EnergyAddWithEffect(ulong v, MoneyEffect effect = MoneyEffect.Default, MoneyChangePara paras = null)
        {
            // Unlike the setter, this adds without checking MaxEnergy.
            energy += v;
            EnergyChange?.Invoke(v, effect, paras != null ? paras : new MoneyChangePara());
        }

        public enum MissionState
        {
            Fin, //已完成
            WaitReceive,//已完成 可领取奖励
            NotFin//未完成
        }

        public List<string> secretCodeUsed;

        public bool marked;
        public bool newPlayerHelpFin;
        public bool newPlayerHelpFin2;
        public bool newPlayerHelpFin3;

        /// <summary>
        /// Stored as culture-formatted text and read back with DateTime.Parse in
        /// GameManagerBase.Start.
        /// </summary>
        public string lastLoginTime;
        public int ContiueLoginDay;
        public string lastOnlineTime;

        public string missionState;

        public class MoneyChangePara
        {
            public Vector3? beginPos;
            public bool beginPosIsScreenPos;
            public int effectCount = 1;
        }

        /// <summary>
        /// Values can be combined; Default (0) means no flag is set.
        /// </summary>
        [Flags]
        public enum MoneyEffect
        {
            Default =0,
            NoCommonEffect=1,
            FlyMoney=2,
            FlyMoney2=4,
        }

        public event Action<ulong,MoneyEffect,MoneyChangePara> MoneyChange;
        public event Action<ulong, MoneyEffect, MoneyChangePara> Money2Change;
        public event Action<ulong, MoneyEffect, MoneyChangePara> EnergyChange;

        public void Save()
        {
            // The timestamp is set before serializing, so it is part of the saved JSON.
            // JsonUtility writes the serialized fields, not the events.
            lastOnlineTime = DateTime.Now.ToString();
            PlayerPrefs.SetString("SaveData", JsonUtility.ToJson(this));
            PlayerPrefs.Save();
        }

        public void Load()
        {
            // Overwrites the existing instance in place, so fields absent from the JSON keep their
            // current values.
            JsonUtility.FromJsonOverwrite(PlayerPrefs.GetString("SaveData"), this);
        }
    }

    /// <summary>
    /// 游戏主逻辑控制
    /// </summary>
    public abstract class GameManagerBase<T> : SingleMono<T> where T : GameManagerBase<T>
    {
        public Camera camUI;

        public DateTime? lastLoginTime;
        public DateTime? lastOnlineTime;
        /// <summary>
        /// Invoked once from Start with 1 for a next-day login, 0 for a same-day login and -1 for a
        /// reset. Subscribers must attach before Start runs.
        /// </summary>
        public Action<int> LoginTriggered;

        /// <summary>
        /// 强制使用广告按钮的显示状态
        /// </summary>
        [SerializeField] bool EditorTestAdsOn;

        public enum RunMode
        {
            SDKFunc,
            Development,
        }

        /// <summary>
        /// 运行模式
        /// </summary>
        [Tooltip("Development模式下 广告按钮直接发放奖励 并且新玩家会有大量初始资源")]
        public RunMode runMode = RunMode.SDKFunc;

        public enum AdsButtonHideMode
        {
            AlwaysShow,
            HideBy_AdsOn_ChannelExistsAds,
            AlwaysHide
        }

        public AdsButtonHideMode adsButtonHideMode;

        public bool gamePayOn;
        public bool internalTool;

        public bool markOn = true;

        /// <summary>
        /// The subclass supplies the instance; Awake loads into it, so it must exist before Awake
        /// runs.
        /// </summary>
        protected abstract SaveData SaveData { get; }

        public override SingleMode singleMode { get => SingleMode.Delete_New; }

        protected override bool Awake()
        {
            // When the base reports false, nothing is loaded and the vibrator is not created.
            if (!base.Awake())
                return false;
            SaveData.Load();
            if (PlayerPrefs.HasKey("SaveData"))
            {
                JsonUtility.FromJsonOverwrite(PlayerPrefs.GetString("SaveData"), SaveData);
            }
            else
            {
                // Only the Development mode adds starting money here; nothing is saved until a
                // later Save call.
                CreateNewSave();
            }

            vibrator = new Vibrator();

            return true;
        }

        public virtual void Start()
        {
            DateTime now = DateTime.Now;
            if (string.IsNullOrEmpty(SaveData.lastLoginTime))
            {
                // Default of a nullable DateTime is null, which leads to the -10 day value below.
                lastLoginTime = default;
            }
            else
            {
                lastLoginTime = DateTime.Parse(SaveData.lastLoginTime);
            }

            if (string.IsNullOrEmpty(SaveData.lastOnlineTime))
            {
                lastOnlineTime = default;
            }
            else
            {
                lastOnlineTime = DateTime.Parse(SaveData.lastOnlineTime);
            }

            // Changes only the in-memory record; it is persisted by the next Save.
            SaveData.lastLoginTime = now.ToString();


            int nd = (now.Date - DateTime.MinValue).Days;
            int ld = lastLoginTime.HasValue ? (lastLoginTime.Value.Date - DateTime.MinValue).Days : -10;
            // Compares day numbers, so a year change counts like any other. Day 41 followed by day
            // 42 extends the streak. The same day keeps it, and any other value, including -10 from
            // a missing record, resets it to 1.
            if (nd == ld + 1)
            {
                SaveData.ContiueLoginDay += 1;
                LoginTriggered?.Invoke(1);
            }
            else if (nd == ld)
            {
                LoginTriggered?.Invoke(0);
            }
            else
            {
                SaveData.ContiueLoginDay = 1;
                LoginTriggered?.Invoke(-1);
            }
        }

        protected virtual void CreateNewSave()
        {
            if (runMode == RunMode.Development)
            {
                SaveData.Money += 90000;
            }
        }

        public bool AdsOn
        {
            get
            {
                // Reads TJCfg.adOpen on every access and logs it each time.
                Debug.Log("TJCfg:" + TJCfg.adOpen);
                return TJCfg.adOpen;
            }
        }

        internal bool AdsButtonOn
        {
            get
            {
                switch (adsButtonHideMode)
                {
                    case AdsButtonHideMode.AlwaysShow:
                        return true;
                    case AdsButtonHideMode.HideBy_AdsOn_ChannelExistsAds:
                        // The channel tag alone shows the button even when ads are off. Otherwise
                        // ads must be on and at least one tag must exist.
                        return TJAds.tags.Contains(TJAds.Tag.channel) || (AdsOn && TJAds.tags.Count >= 1);
                    case AdsButtonHideMode.AlwaysHide:
                        return false;
                    default:
                        return false;
                }
            }
        }

        public RateApp.Channel markChannel
        {
            get
            {
                // Several strings share a result ("baidu2" gives baidu, "wandoujia" gives jiuyou);
                // any unlisted string gives unknown.
                switch (TJApp.channel)
                {
                    case "taptap":
                        return RateApp.Channel.taptap;
                    case "haoyou":
                        return RateApp.Channel.haoyou;
                    case "baidu":
                        return RateApp.Channel.baidu;
                    case "baidu2":
                        return RateApp.Channel.baidu;
                    case "oppo":
                        return RateApp.Channel.oppo;
                    case "vivo":
                        return RateApp.Channel.vivo;
                    case "lenovo":
                        return RateApp.Channel.lenovo;
                    case "xiaomi":
                        return RateApp.Channel.xiaomi;
                    case "qihoo":
                        return RateApp.Channel.qihoo;
                    case "4399":
                        return RateApp.Channel.m4399;
                    case "meizu":
                        return RateApp.Channel.meizu;
                    case "huawei":
                        return RateApp.Channel.huawei;
                    case "jiuyou":
                        return RateApp.Channel.jiuyou;
                    case "wandoujia":
                        return RateApp.Channel.jiuyou;
                    case "yyb":
                        return RateApp.Channel.yyb;
                    default:
                        return RateApp.Channel.unknown;
                }
            }
        }

        /// <summary>
        /// Rating is offered only when both the inspector flag and the ad config are on.
        /// </summary>
        public bool MarkOn => markOn && AdsOn;

        Vibrator vibrator;

        Coroutine shockCdIns;

        public void NativeShock(float t = 0.02f)
        {
            // A second call in the same frame returns here. The cooldown starts even when ShakeOn
            // is off.
            if (shockCdIns != null)
                return;
            shockCdIns = StartCoroutine(ShockCdProcess());

            if (SaveData.ShakeOn)
                vibrator.vibrate((long)(t*1000));
        }

        IEnumerator ShockCdProcess()
        {
            // Waits one frame, then clears the handle so the next NativeShock call can vibrate.
            yield return null;
            shockCdIns = null;
        }
    }

    public static class GameManagerEx
    {
        public static void PlayManaged(this AudioSource self)
        {
            // Playback is skipped entirely while voice is off; nothing is queued for later.
            if (GameManager.Instance.saveData.VoiceOn)
                self.Play();
        }

        public static void PlayOneShotManaged(this AudioSource self, AudioClip clip)
        {
            if (GameManager.Instance.saveData.VoiceOn)
                self.PlayOneShot(clip);
        }
    }

    [RequireComponent(typeof(MuteControlActiveState))]
    public class GamePayControl : MonoBehaviour
    {
        // Start is called before the first frame update
        void Start()
        {
            var c = GetComponent<MuteControlActiveState>();
            // Checked once at Start; a later change to gamePayOn does not lift or add the hide
            // request.
            if (!GameManager.Instance.gamePayOn)
            {
                c.control.Add(this);
            }
        }
    }

    public class InternalToolControl:MonoBehaviour
    {
        private void OnEnable()
        {
            // Runs on every enable, so the object deactivates itself again each time while
            // internalTool is false.
            if (!GameManager.Instance.internalTool)
                gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// 用于接受多个显示要求 如果有任何控制不显示返回  均显示才显示
    /// </summary>
    public class MuteControlActiveState : MonoBehaviour
    {
        public MultiControlSet<object> control;
        private void Awake()
        {
            // Created in Awake so that control exists before other components add or remove
            // requests in their Start; the callback applies the combined result to this object.
            control = new MultiControlSet<object>(true, b => { gameObject.SetActive(b); });
        }
    }
}
