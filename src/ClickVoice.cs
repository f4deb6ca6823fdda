/*
 * Plays one click clip at the configured click volume whenever a Button under this object is
 * clicked or a Toggle under it changes value.
 */
using UnityEngine;
using UnityEngine.UI;
public class ClickVoice : MonoBehaviour
{
    public AudioClip clip;
    // Start is called before the first frame update
    void Start()
    {
        // GetComponentsInChildren without includeInactive finds only the children that are active
        // when Start runs, so controls enabled later get no sound.
        var buts = transform.GetComponentsInChildren<Button>();
        foreach (var but in buts)
        {
            but.onClick.AddListener(() =>
            {
                GameManager.Instance.PlayAudioClipOneShot(clip, GameConfig.Instance.Voice_click);
            });
        }
        var toggles = transform.GetComponentsInChildren<Toggle>();
        foreach (var toggle in toggles)
        {
            // The listener ignores the new value, so turning a toggle on and turning it off both
            // play the sound.
            toggle.onValueChanged.AddListener((b) =>
            {
                GameManager.Instance.PlayAudioClipOneShot(clip, GameConfig.Instance.Voice_click);
            });
        }
    }
}
