/*
 * Picks the character's sprite animation from game state. Init receives the loaded
 * CharacterAnimationData through a callback and subscribes to static GamePlay, game-over and
 * kill-zone events, which set the started, won, dying and dead flags. Update then selects one
 * frame set by priority and, in its later branches, infers walking and facing from the x movement
 * since the previous frame. The event handlers are removed on disable as well as on destroy, so
 * the component reacts again only after another Init.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(UI2DSpriteAnimation))]
public class CharacterAnimationController : MonoBehaviour
{
    public bool Walking;
    public bool won;
    public bool dying;
    public bool dead;
    public bool started;
    public float startPoseTime = 0;
    private float lastXPos = 0;

    public Sprite medalScreenFrame
    {
        get 
        {
			return animData.medalScreenFrame;
        }
    }
	public CharacterAnimationData animData;

    UI2DSpriteAnimation anim;

    private static int deathCount;
    private float lastDeathCountIncrementTime;

    public BulletAnimationData GetBulletAnimData()
    {
        if (Game.HasFastBullet)
        {
            return animData.fastBullet;
        }
        else
        {
            return animData.bullet;
        }
    }

    /// <summary>
    /// Update uses anim and animData once started is set, and both are assigned only when the
    /// callback receives a CharacterAnimationData; the character then starts on its looping winner
    /// frames. Events are subscribed whatever the load result.
    /// </summary>
    public void Init()
    {
        CharacterLoader.GetLoadedCharacter(delegate(object result)
        {
            if (result.GetType() == typeof(string))
            {
                Debug.LogError("GetLoadedCharacter Error: " + result);
            }
            else if (result.GetType() == typeof(CharacterAnimationData))
            {
                animData = (CharacterAnimationData)result;
                anim = GetComponent<UI2DSpriteAnimation>();
                anim.frames = animData.winnerFrames;
                anim.enabled = true;
                Debug.Log("Character Anim Frames = "+anim.frames.Length);

            }
            else
            {
                Debug.Log("THERE WAS A MAJOR ERROR LOADING THE SELECTED CHARACTER");
            }
        });

        GamePlay.Started += HandleStarted;
        GamePlay.PlayerDiedFromBullet += HandleDead;
        GamePlay.Ended += HandleEnded;
        GameOverEffectController.gameOverEffectStarted += HandleDying;
        GameOverEffect.characterDestroyed += HandleDead;
        NukeKillZone.characterInsideKillZone += HandleDead;
    }

    /// <summary>
    /// Removing handlers that were never added is harmless in C#, so running this cleanup here and
    /// again at destruction causes no error.
    /// </summary>
    private void OnDisable()
    {
        OnDestroy();
    }

    void OnDestroy()
    {
        GamePlay.Started -= HandleStarted;
        GamePlay.PlayerDiedFromBullet -= HandleDead;
        GamePlay.Ended -= HandleEnded;
        GameOverEffectController.gameOverEffectStarted -= HandleDying;
        GameOverEffect.characterDestroyed -= HandleDead;
        NukeKillZone.characterInsideKillZone -= HandleDead;
    }

    void HandleEnded()
    {
        if (this.gameObject == null || this.transform == null) return; //destroyed, probably..
        if (GamePlay.lives > 0) //they won
        {
            won = true;
        }
        else //they died
        {
            won = false;
        }
    }

    void HandleStarted()
    {
        dying = false;
        dead = false;
        won = false;
        started = true;
        startPoseTime = Time.time;
    }

    void HandleDying()
    {
        if (GamePlay.lives > 0) return;
        dying = true;
    }

    /// <summary>
    /// One death can arrive through several events, so the counter advances at most once per
    /// second. deathCount is static, so it counts across instances: the 4th, 8th and every later
    /// fourth counted death play "SHDie". dead is set even inside the one-second window.
    /// </summary>
    void HandleDead()
    {
        if (GamePlay.lives > 0) return;

        if (Time.time - lastDeathCountIncrementTime > 1.0f)
        {
            Debug.Log("<color=Magenta>HANDLE DEAD</color>");
            lastDeathCountIncrementTime = Time.time;

            deathCount++;

            if (deathCount % 4 == 0)
            {
                ShadyHypeController.Instance.PlaySound("SHDie", 1.5f);
            }
        }

        dead = true;
    }

    void PlayShootSound(int amount)
    {
    }
	
	public void PlayCollectSound()
	{
	}

    IEnumerator DoPlayShootSound(int amount)
    {
        for (int i = 0; i < amount; i++)
        {
            NGUITools.PlaySound(animData.shootSound, 1, 1);
            yield return new WaitForSeconds(0.3f);
        }
    }

    /// <summary>
    /// Each branch assigns frames only when they differ, so a looping animation isn't restarted
    /// every frame. The start-pose and pause branches return early, so walking and facing aren't
    /// updated during them. dead outranks dying once both are set.
    /// </summary>
    void Update()
    {
        if (!started) return;

        if (startPoseTime > 0) //turbo jump anim and pose
        {
            if (anim.frames != animData.winnerFrames)
            {
                PlayShootSound(4);
                anim.frames = animData.winnerFrames;
                anim.loop = true;
                anim.enabled = true;
            }
            // The start pose lasts one second after Started; zero marks it finished.
            if (Time.time - startPoseTime > 1.0f)
            {
                startPoseTime = 0;
            }
            return;
        }

        else if (Game.Paused && GamePlay.Instance.countDownLabel.text == string.Empty)
        {
            // Reached while paused with an empty countdown label, where the winner frames serve as
            // a pause pose.
            if (anim.frames != animData.winnerFrames)
            {
                PlayShootSound(4);
                anim.frames = animData.winnerFrames;
                anim.loop = true;
                anim.enabled = true;
            }
            return;
        }

        else if (won)
        {
            if (anim.frames != animData.winnerFrames)
            {
                PlayShootSound(4);
                anim.frames = animData.winnerFrames;
                anim.loop = true;
                anim.enabled = true;
            }

        }
        else if (dead)
        {
            if (anim.frames != animData.deadFrames)
            {
                anim.frames = animData.deadFrames;
                anim.loop = true;
                anim.enabled = true;
            }

        }
        else if (dying)
        {
            if (anim.frames != animData.dyingFrames)
            {
                anim.frames = animData.dyingFrames;
                anim.loop = true;
                anim.enabled = true;
            }

        }
        else if (Walking)
        {
            if (anim.frames != animData.walkFrames)
            {
                anim.frames = animData.walkFrames;
                anim.loop = true;
                anim.enabled = true;
            }

        }
        else if (anim.frames != animData.idleFrames)
        {
            anim.frames = animData.idleFrames;
            anim.loop = true;
            anim.enabled = true;
        }

        HandleWalking();
        HandleMirroring();
    }

    /// <summary>
    /// Only x differs between the two points, so the distance equals the x change since the last
    /// frame; more than 0.001 units counts as walking. This must run before HandleMirroring, which
    /// updates lastXPos.
    /// </summary>
    void HandleWalking()
    {

        if (Vector3.Distance(transform.position, new Vector3(lastXPos, transform.position.y, transform.position.z)) > 0.001f)
        {
            Walking = true;
        }
        else
        {
            Walking = false;
        }
    }

    /// <summary>
    /// Moving left flips the sprite with an x scale of -1, moving right restores 1, and no movement
    /// keeps the last facing. Any other scale on the transform is overwritten.
    /// </summary>
    void HandleMirroring()
    {
        if (transform.position.x < lastXPos)
        {
            transform.localScale = new Vector3(-1, 1, 1);
        }
        else if (transform.position.x > lastXPos)
        {
            transform.localScale = new Vector3(1, 1, 1);
        }

        lastXPos = transform.position.x;
    }
}
