/*
 * Pickup item that leaves at a random upward diagonal, curves downward under speedFall, bounces
 * off tagged walls and, on touching the player, applies the GamePlayingWindow buff or debuff
 * matching toolType. After toolItemRemindAfter seconds it plays its Process animation, and after
 * toolItemDisappearAfterRemind more seconds it is marked timed out. From then on,
 * DestroyTryOnLight removes it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class ToolItem : MonoBehaviour
{
    public enum ToolType
    {
        fireSpeedAdd,
        virusSlow,
        moneyShot,
        fireDamageAdd,
        wingman,
        virusBig,
        playerSlow,
        virusFast,
        forceHit,
        shield,
    }
    
    Vector2 MoveDir;
    public float speed;

    public AudioClip audioClip;
    

    private bool timeOut;

    public ToolType toolType;

    public float speedFall = 1;
    public bool BuffElseDebuff;

    IEnumerator Start()
    {
        InitMoveDir();
        
        var cfg = GameConfig.Instance;
        yield return new WaitForSeconds(cfg.toolItemRemindAfter);
        GetComponent<Animator>().Play("Process");
        yield return new WaitForSeconds(cfg.toolItemDisappearAfterRemind);
        timeOut = true;
    }

    public void DestroyTryOnLight()
    {
        // Calls before the timeout are ignored, so an item cannot be removed this way early.
        if(!timeOut)return;
        Destroy(gameObject);
    }

    

    // Update is called once per frame
    void Update()
    {
        // Pulls the heading's y down until it reaches -1. Translate normalizes the heading, so the
        // item's speed stays constant and only its direction bends, from (0.7, 0.7) toward
        // straight down.
        if(MoveDir.y > -1)
            MoveDir.y -= Time.deltaTime * speedFall;
        
        
        transform.Translate(MoveDir.normalized * Time.deltaTime * speed, Space.World);
    }

    void InitMoveDir(int p = 0)
    {
        if (p == 0)
        {
            // Random.Range with ints excludes 2, so it returns 0 or 1, picking left or right with
            // equal odds.
            p = Random.Range(0, 2) > 0 ? 1 : -1;
        }
        // Both components lie between 0.5 and 1 before normalizing, so the item always starts
        // upward at roughly 27 to 63 degrees from horizontal.
        var v = new Vector2(Random.Range(.5f, 1f) * p, Random.Range(.5f, 1f));
        MoveDir = v.normalized;
    }
    
    
    void OnCollisionEnter2D(Collision2D collision)
    {
        var tag = collision.gameObject.tag;
        var wall = collision.gameObject.GetComponent<Wall>();

        if (tag == "WallSide" || tag == "WallD" || tag == "WallU")
        {
            // A wall tag without a Wall component leaves the heading unchanged.
            if (wall != null) MoveDir = Vector2.Reflect(MoveDir, wall.normal);
        }
        if(tag == "Player")
        {
            // Destroy takes effect at the end of the frame, so the sound and the buff below still
            // run.
            Destroy(gameObject);
            GameManager.Instance.PlayAudioClipOneShot(audioClip, GameConfig.Instance.Voice_gotToolItem);
            
            var w = GamePlayingWindow.Instance;
            switch (toolType)
            {
                case ToolType.fireSpeedAdd:
                    w.Buff_fireSpeedAdd();
                    break;
                case ToolType.virusSlow:
                    w.Buff_virusSlow();
                    break;
                case ToolType.moneyShot:
                    w.Buff_moneyShot();
                    break;
                case ToolType.fireDamageAdd:
                    w.Buff_fireDamageAdd();
                    break;
                case ToolType.wingman:
                    w.Buff_wingman();
                    break;
                case ToolType.virusBig:
                    w.Buff_virusBig();
                    break;
                case ToolType.playerSlow:
                    w.Buff_playerSlow();
                    break;
                case ToolType.virusFast:
                    w.Buff_virusFast();
                    break;
                case ToolType.forceHit:
                    w.Buff_forceHit();
                    break;
                case ToolType.shield:
                    w.Buff_shield();
                    break;
            }
        }
    }
}
