/*
 * Binds two toggles to the save data's ShakeOn and VoiceOn in both directions. Awake copies the
 * saved values into the toggles, listens for save-side changes and writes toggle changes back.
 * None of this wiring happens when the base Awake returns false.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameSettingWindow : GameWindowBase<GameSettingWindow>
{
    public Toggle shock;
    public Toggle voice;
    protected override bool MainGroupManaged
    {
        get
        {
            return false;
        }
    }
    protected override bool Awake()
    {
        if (base.Awake() == false)
        {
            return false;
        }
        SaveData2 sd = GameManager.Instance.saveData;
        // The toggles are set before their listeners are added, so this first assignment does not
        // write back to the save.
        shock.isOn = sd.ShakeOn;
        voice.isOn = sd.VoiceOn;
        sd.ShockChange += Sd_ShockChange;
        sd.VoiceChange += Sd_VoiceChange;
        shock.onValueChanged.AddListener((b) =>
        {
            sd.ShakeOn = b;
        });
        voice.onValueChanged.AddListener((b) =>
        {
            sd.VoiceOn = b;
        });
        return true;
    }

    private void Sd_ShockChange()
    {
        SaveData2 sd = GameManager.Instance.saveData;
        shock.isOn = sd.ShakeOn;
    }

    private void Sd_VoiceChange()
    {
        SaveData2 sd = GameManager.Instance.saveData;
        voice.isOn = sd.VoiceOn;
    }
}
