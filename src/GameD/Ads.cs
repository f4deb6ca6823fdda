/*
 * Shows an ad icon for as long as one or more callers hold it open. Show raises a counter and
 * starts a coroutine that calls ShowTry every half second until the icon appears or Close stops
 * the loop. Close lowers the counter and only hides the icon and refreshes the ad data when the
 * counter is no longer positive. AdsButtonControl adds or removes itself as a hide request on a
 * MuteControlActiveState, based on GameManager's AdsButtonOn.
 */
using System.Collections.Generic;
using UnityEngine;
using VELMENEX.DevKit;
using UnityEngine.UI;
using GameD;
using BelviNia.TJAndroid.TJMiniAd;

namespace GameD
{
    public class Ads : SingleMono<Ads>
    {
        public Image icon;
        TJDataItem iconDataItem;

        /// <summary>
        /// Counts Show calls that have no matching Close yet, so two Show calls need two Close
        /// calls before the icon is torn down.
        /// </summary>
        public int isOn;
        /// <summary>
        /// Only the last Close clears this flag, which ends every running ShowTrys loop at its next
        /// check.
        /// </summary>
        bool hutuiTryOrder;

        private void Start()
        {
            TJSDKBase.Instance.Setup();

            Debug.Log(TJDK.GO);
        }

        public void Show()
        {
            isOn += 1;
            hutuiTryOrder = true;
            StartCoroutine(ShowTrys());
        }

        public override SingleMode singleMode { get => SingleMode.Delete_New; }

        System.Collections.IEnumerator ShowTrys()
        {
            bool r = false;
            // The wait comes after each attempt, so a loop ends one half-second pause after
            // success; a real-time wait keeps retrying while timeScale is zero.
            while (!r && hutuiTryOrder)
            {
                r = ShowTry();
                yield return new WaitForSecondsRealtime(0.5f);
            }
        }

        public bool ShowTry()
        {
            // All four conditions must hold; on success the data item is kept for Click, otherwise
            // the icon is hidden and the caller retries.
            if (TJMain.Instance.isIconReady() && TJCfg.GetModuleState(TJCfg.ModuleType.hutui)
                && GameManager.Instance.AdsOn && TJAds.freeAd)
            {
                icon.gameObject.SetActive(true);
                iconDataItem = TJMain.Instance.GetIconData();
                icon.sprite = iconDataItem.iconSprite;
                TJMain.Instance.ShowIconEvent();
                return true;
            }
            else
            {
                icon.gameObject.SetActive(false);
                return false;
            }
        }

        public void Close()
        {
            isOn -= 1;
            if (isOn > 0)
                return;

            hutuiTryOrder = false;
            TJMain.Instance.FreshAdData(ADTYPE.icon);
            TJMain.Instance.FreshIcon();
            icon.gameObject.SetActive(false);
        }

        public void Click()
        {
            // Opens the item stored by the most recent successful ShowTry.
            TJMain.Instance.OpenIconUrl(iconDataItem);
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                TJApp.Quit();
            }
        }
    }

    /// <summary>
    /// 广告按钮显示控制
    /// </summary>
    [RequireComponent(typeof(MuteControlActiveState))]
    public class AdsButtonControl : MonoBehaviour
    {
        void Start()
        {
            // Deal runs once with the current state and is also passed to TJCfg.WaitForData so it
            // can run again.
            Deal();
            TJCfg.WaitForData(Deal);
        }

        void Deal()
        {
            var c = GetComponent<MuteControlActiveState>();
            // This component itself is the key, so removing it lifts the hide request and adding
            // it sets one.
            if(GameManager.Instance.AdsButtonOn)
            {
                c.control.Remove(this);
            }
            else
            {
                c.control.Add(this);
            }
        }
    }
}
