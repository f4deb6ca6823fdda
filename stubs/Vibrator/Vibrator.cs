// Stand-in for the device's vibrator (Android's vibration service): it writes each vibration to the log.
using UnityEngine;

public class Vibrator
{
    public void vibrate(long ms)
    {
        Debug.Log("[Vibrator] vibrate " + ms + " ms");
    }
}
