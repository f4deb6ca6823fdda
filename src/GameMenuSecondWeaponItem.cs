using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A secondary weapon's toggle in the menu; turning it on selects the weapon once its level is
/// reached.
/// </summary>
public class GameMenuSecondWeaponItem : MonoBehaviour
{
    public string weaponName;
    public SecondWeaponBase secondWeaponPrefab;

    Toggle toggle;

    void Awake()
    {
        toggle = GetComponent<Toggle>();
        toggle.onValueChanged.AddListener(OnValueChanged);
    }

    void OnValueChanged(bool on)
    {
        if (!on)
            return;
        var w2 = GameConfigWeapon2.Instance.devStars.First(q => q.weaponName == weaponName);
        if (GameManager.Instance.saveData.curLevel >= w2.unlockLevel)
        {
            GameMenuWindow.Instance.SelectSecondWeapon(weaponName);
        }
        else
        {
            ShowInfo.Instance.Show($"第{w2.unlockLevel}关解锁");
            toggle.isOn = false;
        }
    }
}
