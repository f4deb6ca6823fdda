/*
 * Inspector context-menu commands that stop or play the ParticleSystem on this GameObject.
 */
using UnityEngine;

public class ParticleTest : MonoBehaviour
{
    [ContextMenu("Stop")]
    public void Stop()
    {
        GetComponent<ParticleSystem>().Stop();
    }

    [ContextMenu("Play")]
    public void Play()
    {
        GetComponent<ParticleSystem>().Play();
    }
}
