/*
 * Switches the ship between cruise and combat looks. EnterFight plays the attack flare and the
 * fight particle set and fires the Animator trigger toFight, while EnterNormal reverses this with
 * toNormal; Player calls them on touch down and up.
 */
using UnityEngine;
using UnityEngine.Playables;

public class PlayerFly : MonoBehaviour
{
    public ParticleSystem[] flyNormal;
    public ParticleSystem[] flyFight;
    public ParticleSystem fireOnAttack;
    public void EnterNormal()
    {
        fireOnAttack.Stop();
        
        GetComponent<Animator>().SetTrigger("toNormal");
        foreach (var ps in flyNormal)
        {
            ps.Play();
        }
        foreach (var ps in flyFight)
        {
            ps.Stop();
        }

    }
    public void EnterFight()
    {        
        fireOnAttack.Play();
        
        GetComponent<Animator>().SetTrigger("toFight");
        foreach (var ps in flyNormal)
        {
            ps.Stop();
        }
        foreach (var ps in flyFight)
        {
            ps.Play();
        }
    }

    void Test()
    {
        GetComponent<PlayableDirector>().Play(null, DirectorWrapMode.Loop);
    }
}
