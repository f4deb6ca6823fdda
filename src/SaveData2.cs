/*
 * Extends the base save data with the player's progress. It stores the current level, per-stat
 * upgrade levels, secondary-weapon parameter levels and the selected weapon. It also keeps the
 * time-money claim time as text, VIP day markers, and a difficulty offset whose setter clamps it
 * to GameConfig's HardLevelOffset_Range.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using static GameD.SaveData;
using static SaveData2;
[Serializable]
public class SaveData2 : GameD.SaveData
{
    [Serializable]
    public class secondWeaponParaStr
    {
        public string weaponName;
        public int paraLvA=1;
        public int paraLvB = 1;
    }
    public int curLevel=1;
    /// <summary>
    /// Upgrade levels are 1-based when GameManager indexes config rows, but these fields default to
    /// 0.
    /// </summary>
    public int dLv_coinValue;
    public int dLv_coinValue2;
    public int dLv_fireDamage;
    public int dLv_fireSpeed;
    [Header("副武器")]
    public List<secondWeaponParaStr> dlv_secondWeaponPara;
    public string curSelectWeapon2;
    public string lastClaimTimeMoney;
    public int VIPEndDay;
    public int curVIPTypeIndex;
    public int VIPClaimLastDay;
    [SerializeField]
    private float hardLvOffsetHP = 1;
    /// <summary>
    /// A plain day-of-year subtraction: end day 40 on day 35 gives 5 days left.
    /// </summary>
    public int VIPLeftDay { get => VIPEndDay - System.DateTime.Now.DayOfYear; }
    public float HardLvOffsetHP { get => hardLvOffsetHP; 
        set {
            var range = GameConfig.Instance.HardLevelOffset_Range;
            hardLvOffsetHP =Mathf.Clamp( value, range.x, range.y);
        } }
}
