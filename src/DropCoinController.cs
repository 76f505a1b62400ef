/*
 * Controls a coin dropped during play. Falling(val) stores the coin's value, plays the falling
 * frames and tweens the coin down to the floor found by a raycast. HitFloor then switches to the
 * floor frames, starts a repeating wobble and starts a timer that destroys the coin. If a collider
 * tagged Character, Shield or HyperBlast touches the coin, Collected plays sounds and raises
 * CoinCollected with the value. The first coin to land pauses the game and shows a dialog;
 * FirstCoin closes it, resumes play and stores a flag so the dialog is not shown again.
 */
using UnityEngine;
using DG.Tweening;

[RequireComponent(typeof(BoxCollider))]
[RequireComponent(typeof(UI2DSpriteAnimation))]
[RequireComponent(typeof(UI2DSprite))]
public class DropCoinController : MonoBehaviour
{
    public static event System.Action<int> CoinCollected;
    #region inspector
    [SerializeField]
    private Sprite[] fallingFrames;
    [SerializeField]
    private Sprite[] onFloorFrames;
    #endregion
    private UI2DSpriteAnimation spAnim;
    private int coinValue = 0;

    [SerializeField]
    private ParticleSystem shimmerEffect;
    [SerializeField]
    private GameObject collectedEffect;

    public Vector3 wobbleAmount = new Vector3(1f, 0f, 0f);
    public float wobbleSpeed = 0.5f;

    void Start()
    {
        SceneController.SceneChanged += HandleSceneChanged;
    }

    void OnEnable()
    {
        spAnim = gameObject.GetComponent<UI2DSpriteAnimation>();
    }

    void HandleSceneChanged()
    {
        Debug.Log("Destroying Coin", gameObject);
        Destroy(gameObject);
    }

    void OnDisable()
    {
        GamePlay.Instance.FadeInText();
    }

    void OnDestroy()
    {
        transform.DOKill();
        SceneController.SceneChanged -= HandleSceneChanged;
    }

    void Falling(int val)
    {
        // Coins worth 10 or more shimmer at 30 particles per second. Lower values emit none.
        if (val >= 10 && shimmerEffect != null)
        {
            shimmerEffect.emissionRate = 30f;
        }
        else if (shimmerEffect != null)
        {
            shimmerEffect.emissionRate = 0f;
        }
        coinValue = val;
        // The collider is made a trigger so that OnTriggerEnter can call Collected.
        collider.enabled = true;
        collider.isTrigger = true;
        if (spAnim == null)
        {
            spAnim = gameObject.GetComponent<UI2DSpriteAnimation>();
        }
        spAnim.frames = fallingFrames;
        spAnim.enabled = true;
        // do a raycast from 1,1 towards the ground to find out where we should tween this coin
        Vector2 top = Camera.main.ViewportToWorldPoint(new Vector3(0f, 1f, 0f));
        // The ray starts at the top of the view at the coin's x and goes straight down for up to
        // 10 units. If nothing is hit, the coin moves to local y -300 instead.
        top = new Vector2(transform.position.x, top.y);
        Vector2 dir = -Vector2.up;
        RaycastHit2D hit = Physics2D.Raycast(top, dir, 10f);
        if (hit.collider)
        {
            transform.DOMoveY(hit.point.y, 0.2f).SetEase(Ease.Linear).OnComplete(HitFloor);
        }
        else
        {
            transform.DOLocalMoveY(-300f, 0.2f).SetEase(Ease.Linear).OnComplete(HitFloor);
        }
    }

    void HitFloor()
    {
        Debug.Log("Coin hit floor");
        AudioManager.Instance.PlaySound(AudioManager.Sounds.Coin);
        if (shimmerEffect != null)
        {
            shimmerEffect.emissionRate = 0f;
        }
        spAnim.frames = onFloorFrames;
        spAnim.enabled = true;
        GamePlay.Instance.FadeOutText();
        StartCoroutine(SetForDestroy());
        transform.DOPunchPosition(wobbleAmount, wobbleSpeed, 10, 1f);
        Shake();
        // Stays 0 until FirstCoin stores 1, so only the first landed coin shows the dialog and
        // pauses the game.
        int seenIt = PlayerPrefs.GetInt("FirstCoin", 0);
        if (seenIt == 0)
        {
            var message = "Collect the coin that just fell to the stage floor!\nYou need coins to unlock songs, power ups and new characters!";
            Game.Instance.ShowConfirmationDialog(message, string.Empty, "FirstCoin", gameObject);

            Game.Paused = true;
            Time.timeScale = 0;
            GamePlay.MusicPlayer.Pause();
        }
    }

    void Shake()
    {
        // Shake schedules itself again each time it completes, so the wobble repeats every two
        // seconds until DOKill runs in Collected or OnDestroy.
        transform.DOPunchPosition(wobbleAmount, wobbleSpeed, 10, 1f).SetDelay(2.0f).OnComplete(Shake);
    }

    System.Collections.IEnumerator SetForDestroy()
    {
        // Counts five one-second waits, skipping frames while the game is paused, then waits one
        // more second. A coin that is not collected is therefore destroyed after about six seconds
        // of unpaused time.
        int timer = 5;
        while (timer != 0)
        {
            if (Game.Paused || Time.timeScale == 0)
            {
                yield return new WaitForEndOfFrame();
            }
            else
            {
                yield return new WaitForSeconds(1f);
                timer--;
            }
        }
        yield return new WaitForSeconds(1f);
        Debug.Log("Destroy Coin");
        Destroy(gameObject);
    }

    void FirstCoin()
    {
        Game.Instance.CloseConfirmationDialog();
        GamePlay.Instance.UnPause();
        Debug.Log("FirstCoin");
        PlayerPrefs.SetInt("FirstCoin", 1);
        Time.timeScale = 1;
    }

    void Collected()
    {
        transform.DOKill();
        if (coinValue >= 10)
        {
            AudioManager.Instance.PlaySound(AudioManager.Sounds.CoinSpecial);
            if (collectedEffect != null)
            {
                GameObject cE = Instantiate(collectedEffect, transform.position, Quaternion.identity) as GameObject;
                cE.transform.localScale = Vector3.one;
                Destroy(cE, 4f);
            }
        }
        else
        {
            // Coins below 10 play the coin sound once per unit of value; for example, a value of 3
            // plays it three times.
            for (int i = 0; i < coinValue; i++)
            {
                AudioManager.Instance.PlaySound(AudioManager.Sounds.Coin);
            }
        }
        // Collected disables the collider below, so a second trigger in the same coin's lifetime
        // does not raise CoinCollected again.
        if (CoinCollected != null && collider.enabled)
        {
            CoinCollected(coinValue);
        }
        spAnim.enabled = false;
        GetComponent<UI2DSprite>().enabled = false;
        collider.enabled = false;
        Destroy(gameObject, 2f);
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.tag == "Character" || other.gameObject.tag == "Shield" || other.gameObject.tag == "HyperBlast")
        {
            Debug.Log("Collected by player... ", gameObject);
            Collected();
        }
    }

}
