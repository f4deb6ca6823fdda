/*
 * An inspector-edited config asset, used as a singleton, that holds the game's tuning data. It
 * covers virus sizes and colours, per-level and per-upgrade tables, tool-item drops, energy,
 * screen shake, sound volumes with replay cooldowns, and the difficulty offset. The nested
 * serializable classes are the row types of its arrays. Most values are plain data read by other
 * code. MaxEnergy alone reaches into GameManager's save data to pick a row.
 */
using System;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(menuName = "GameConfig")]
public class GameConfig : SingletonConfigInResource<GameConfig>
{
    [Serializable]
    public class VirusSetStr
    {
        public float scale=1;
        public float cost=1;
        public float speedP=1;
    }
    [Serializable]
    public class ColorHpStr
    {
        public Color color;
        public float playerFireForceP=1;
    }
    [Serializable]
    public class LevelSetStr
    {
        public float hpPara;
        public float hpPara2;
        public int coinDropCount;
        public int coinDropCountEffect;
    }
    [Serializable]
    public class DevelopStr
    {                           
        public int fireSpeed;
        public ulong fireSpeedNextCost;
        public ulong fireDamage;
        public ulong fireDamageNextCost;
        public ulong coinValue;
        public ulong coinValueNextCost;
        public ulong coinValue2;
        public ulong coinValueNextCost2;
    }
    [Serializable]
    public class ToolItemConfigStr
    {
        public ToolItem toolItem;
        public int beginLevel;
    }
    [Serializable]
    public class EnergyStr
    {
        public int level;
        public int maxEnergy;
    }
    [Serializable]
    public class VoiceCdStr
    {
        public AudioClip clip;
        public float cdTime;
    }
   [Header("Virus")]
    public string[] virusPaths;
    public VirusSetStr[] virusSizeLevels;
    public ColorHpStr[] colorHpStrs;
    public float virusBaseSpeed = 1;  
    public float virusShrinkDuring = 0.1f;
    public float virusShrinkDuring2 = 0.1f;
    public float virusShrinkRange = 1;   
    public float virusBeHitSlowDuring = 0.2f;
    public float virusBeHitSlowValue = 0.4f;

    [Header("LevelDatasFromExcel")]
    public LevelSetStr[] levelDataSet;
    public DevelopStr[] developDataSet;

    [Header("ToolItem")]
    public ToolItemConfigStr[] toolItems;
    /// <summary>
    /// Clamp bounds for SaveData2.HardLvOffsetHP, with x as the minimum and y as the maximum.
    /// </summary>
    public Vector2 HardLevelOffset_Range=new Vector2(0.8f,2);
    public float toolItemChance;
    public float toolItemDoubleChance;
    public int toolItem_maxLevelDrop=15;
    public float toolItemRemindAfter;
    public float toolItemDisappearAfterRemind;
    public EnergyStr[] energyLevelInfo;
    public int MaxEnergy
    {
        get
        {
            var curLv = GameManager.Instance.saveData.curLevel;
            // Takes the last row whose level is below the current level, so rows must be sorted by
            // ascending level. With rows at levels 0 and 10, the first row's cap holds up to level
            // 10 and the second row's from level 11. Last throws if no row qualifies.
            return energyLevelInfo.Last(q=>q.level<curLv).maxEnergy;
        }
    }
    [Header("Energy")]
    public int playGameCost = 5;
    /// <summary>
    /// Energy regained per minute. GameManager adds one point every 1/minuteRecover minutes, which
    /// is every 5 minutes at 0.2.
    /// </summary>
    public float minuteRecover = 0.2f;
    [Header("TimeMoney")]
    public float timeMoney_everySecondGotOne = 10;
    public int timeMoney_maxHour = 24;
    /// <summary>
    /// Shock_strength, Shock_during and Shock_force are the arguments to GameArea.Shock's DOTween
    /// shake.
    /// </summary>
    public Vector3 Shock_strength;
    public Vector3 Shock_strengthBac;
    [Header("Shock")]
    public float Shock_during = 1.5f;
    public int Shock_force = 10;
    [Header("Voice")]
    [Range(0, 1)]
    public float Voice_bulletHit;
    [Range(0, 1)]
    public float Voice_virusDeath;
    [Range(0, 1)]
    public float Voice_gotToolItem;
    [Range(0, 1)]
    public float Voice_roleDeath;
    [Range(0, 1)]
    public float Voice_click;
    [Range(0, 1)]
    public float Voice_coinCollect;
    [Range(0, 1)]
    public float Voice_coinReward;
    public AudioClip Voice_coinCollectClip;
    public AudioClip Voice_coinRewardClip;
    /// <summary>
    /// Clips listed here get a minimum gap between plays in PlayAudioClipOneShot. Clips not listed
    /// play on every call.
    /// </summary>
    public VoiceCdStr[] Voice_cdSet;
    [Header("HardLevelOffset")]
    public float HardLevelOffset_passLevelAdd;
    public float HardLevelOffset_failReduce;
    [Header("UIAni")]
    public float playerUIMoveSpeed=1;
}
