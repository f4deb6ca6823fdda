/*
 * Shows one message at a time; each Show replaces the text and restarts the hide timer.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Short message on screen for two seconds of real time.
/// </summary>
public class ShowInfo : SingleMono<ShowInfo>
{
    public Text text;
    Coroutine hideProcess_ins;

    protected override bool Awake()
    {
        if (!base.Awake())
            return false;
        text.enabled = false;
        return true;
    }

    public void Show(string info)
    {
        text.text = info;
        text.enabled = true;
        // Stopping the running timer keeps an older message's timer from hiding a newer message
        // early.
        if (hideProcess_ins != null)
            StopCoroutine(hideProcess_ins);
        hideProcess_ins = StartCoroutine(HideProcess());
    }

    IEnumerator HideProcess()
    {
        // The wait is in real time, so it also runs out while Time.timeScale is 0.
        yield return new WaitForSecondsRealtime(2);
        text.enabled = false;
        hideProcess_ins = null;
    }
}
