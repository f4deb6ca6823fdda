/*
 * A config asset listing secondary weapons, each with its unlock level, two named parameters, and
 * per-star rows of parameter arrays with next-upgrade costs.
 */
using System;
using UnityEngine;

[CreateAssetMenu(menuName = "GameConfigWeapon2")]
public class GameConfigWeapon2 : SingletonConfigInResource<GameConfigWeapon2>
{
    [Serializable]
    public class DevStar
    {
        public float[] paraA;
        public float[] paraB;
        public ulong paraANextCost;
        public ulong paraBNextCost;
    }
    [Serializable]
    public class Weapon2Str
    {
        public string weaponName;
        public int unlockLevel;
        public string paraNameA;
        public string paraNameB;
        public DevStar[] devStar;
    }

    /// <summary>
    /// Entries are keyed by weaponName, the name SaveData2 stores in curSelectWeapon2 and
    /// dlv_secondWeaponPara.
    /// </summary>
    public Weapon2Str[] devStars;

}
