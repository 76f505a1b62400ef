using DG.Tweening;
using System;
using UnityEngine;

/// <summary>
/// Controling script for song event gameobjects required to display lyrics and song icons.
/// </summary>
public class SongEventController : MonoBehaviour
{

    public static bool
        DEBUG_SYNCING = false;

    [SerializeField]
    private Vector3[]
        pathPoints;


    [SerializeField]
    private int
        pathIndex = 0;


    [SerializeField]
    private UITexture
        iconTexture;

    [SerializeField]
    private UILabel
        lyricLabel;

    [SerializeField]
    private ParticleSystem
        shimmerObject;



    public static float
        ROTATE_SPEED = 200f,
        PULSE_SPEED = 2f;


    private string
        iconPopIconName;

    private float
        iconPopTimeValue;


    private Vector3
        startIconScale = Vector3.one,
        lastPosition =  Vector3.zero;


    private GamePlay
        gameplay;

    private float
        flickerOffTime,
        flickerOnTime,
        lastFlickerOnTime,
        lastFlickerOffTime;

    private bool
        doFlicker = false;


    //actual needle time that should hit
    private float
        expectedNeedleTime;


    public static event Action<Vector3> HitFloor;

    public static event Action<Vector3> Destroyed;

    public static event Action<float, float> SyncDebug;

    private SongEvent.EventType
        currentType;

    private float
        lastPulseSize,
        lastRotationDegrees,
        lastRotationSpeedMultiplier;

    void Awake()
    {
        gameplay = GamePlay.Instance;
    }

    void Start()
    {
        Game.gamePauseChanged += HandlegamePauseChanged;
    }

    void OnDestroy()
    {
        Game.gamePauseChanged -= HandlegamePauseChanged;
    }

    /// <summary>
    /// Pause and resume only the root transform's tweens. The rotate and pulse tweens on the child
    /// label and icon are not affected.
    /// </summary>
    void HandlegamePauseChanged(bool isPaused)
    {
        if (isPaused)
        {
            DOTween.Pause(transform);
        }
        else
        {
            DOTween.Play(transform);
        }

    }


    void OnTriggerEnter(Collider other)
    {
        //collected
        if (other.gameObject.tag == "Character"
            || other.gameObject.tag == "Shield"
            || other.gameObject.tag == "HyperBlast"
            || other.gameObject.tag == "Laser")
        {
            GamePlay.Instance.HandleCollected(transform.position);
            // An empty name means the event has no bonus icon to show.
            if (!string.IsNullOrEmpty(iconPopIconName))
            {
                IconPopController.Instance.StartDisplay(iconPopIconName, iconPopTimeValue);
            }

            if (DEBUG_SYNCING && SyncDebug != null)
            {
                SyncDebug(expectedNeedleTime, GamePlay.MusicPlayer.time);
            }
            
            ReturnToPool();


        }

        //destroyed
        else if (other.gameObject.tag == "Enemy")
        {
            if (Destroyed != null)
            {
                Destroyed(transform.position);
            }

            ReturnToPool();
        }
        else if (other.gameObject.tag == "GameOverEffect")
        {
            // A game-over effect only clears events once no lives are left.
            if (GamePlay.lives > 0)
            {
                return;
            }

            if (Destroyed != null)
            {
                Destroyed(transform.position);
            }

            ReturnToPool();

        }
    }

    /// <summary>
    /// Starts the song event.
    /// </summary>
    /// <param name="t">The event type.</param>
    /// <param name="val">The value. (should either be the lyric text or the icon name).</param>
    /// <param name="needleTime">The music time at which the event is expected to hit.</param>
    /// <param name="path">The path (passed in from music manager).</param>
    /// <param name="color">The Color tint of the icon or label.</param>
    /// <param name="iconPop">The icon that will "pop" off of this object upon being collected by the player.</param>
    /// <param name="iconPopTime">The time the "pop" icon will show.</param>
    /// <param name="shimmer">If set to <c>true</c> shimmer will be applied.</param>
    ///  <param name="rotateDegrees">the number of degrees to rotate the lyric or icon back and forth.</param>
    /// <param name="rotateSpeedMultiplier">the rotation speed multiplier; its sign sets the starting direction.</param>
    /// <param name="pulse">amount to pulse lyric or icon image.</param>
    public void StartEvent(SongEvent.EventType t, string val, float needleTime, Vector3[] path, Color color, string iconPop, float iconPopTime, bool shimmer, float rotateDegrees, float rotateSpeedMultiplier, float pulse, float Oversize, float tiltDegrees, float _flickerOnTime, float _flickerOffTime)
    {
        // Kill any tweens left from the previous use of this pooled object before new ones start,
        // so old rotate, pulse or move chains cannot keep running or fire their callbacks on this
        // event.
        DOTween.Kill(transform,false);
        DOTween.Kill(lyricLabel.transform, false);
        DOTween.Kill(iconTexture.transform, false);

        expectedNeedleTime = needleTime;

        iconTexture.gameObject.transform.localScale = startIconScale;
        iconTexture.gameObject.transform.localRotation = Quaternion.identity;

        lyricLabel.gameObject.transform.localScale = Vector3.one;
        lyricLabel.gameObject.transform.localRotation = Quaternion.identity;
        
        currentType = t;

        // A pulse value of 1 means no pulse. Pulse and oversize do not combine: oversize only
        // applies when there is no pulse, because the pulse tween would override the scale.
        if (pulse != 1)
        {
            lastPulseSize = pulse;
            BeginPulsing();
        }
        else if (Oversize != 1f)
        {
            if (t == SongEvent.EventType.Lyric)
            {
                lyricLabel.transform.localScale = Vector3.one * Oversize;

            }
            else if (t == SongEvent.EventType.Icon)
            {
                iconTexture.transform.localScale = startIconScale * Oversize;
            }
        }

        lyricLabel.color = color;
        iconTexture.color = color;

        if (!string.IsNullOrEmpty(iconPop))
        {

            iconPopIconName = iconPop;
            iconPopTimeValue = iconPopTime;
        }
        else
        {
            iconPopIconName = string.Empty;
            iconPopTimeValue = 0f;
        }


        //flicker crap
        if (_flickerOnTime != 0 && _flickerOffTime != 0)
        {
            lastFlickerOnTime = 0f;
            lastFlickerOffTime = 0f;

            flickerOnTime = _flickerOnTime;
            flickerOffTime = _flickerOffTime;
            doFlicker = true;
        }
        else
        {
            lastFlickerOnTime = 0f;
            lastFlickerOffTime = 0f;

            flickerOnTime = 10f;
            flickerOffTime = 0f;
            doFlicker = false;
        }

        shimmerObject.enableEmission = shimmer;
        shimmerObject.gameObject.SetActive(shimmer);

        // Rotation takes priority over tilt. Tilt is a fixed negative z angle and is only applied
        // when the event does not rotate.
        if (rotateDegrees != 0)
        {
            BeginRotating(rotateDegrees, rotateSpeedMultiplier, t);

        }
        else if (tiltDegrees != 0f)
        {
            if (t == SongEvent.EventType.Icon)
            {
                iconTexture.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, -tiltDegrees));
            }
            else if (t == SongEvent.EventType.Lyric)
            {
                lyricLabel.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, -tiltDegrees));
            }
        }
        pathPoints = path;
        if (pathPoints == null || pathPoints.Length == 0)
        {
            Debug.LogError("Tried to start a song event that has no path points.");
            return;
        }

        if (t == SongEvent.EventType.Lyric)
        {
            if (DEBUG_SYNCING)
            {
                lyricLabel.text = expectedNeedleTime.ToString();
            }
            else
            {
                lyricLabel.text = val.ToUpper();
            }
            iconTexture.gameObject.SetActive(false);
            lyricLabel.gameObject.SetActive(true);
        }
        else if (t == SongEvent.EventType.Icon)
        {
            SetIconImage(val);
            if (!gameObject.activeSelf)
            {
                return;
            }
            iconTexture.gameObject.SetActive(true);
            lyricLabel.gameObject.SetActive(false);
        }
        else
        {
            // This covers types that are neither Lyric nor Icon: the event goes back to the pool
            // unplaced and unmoved.
            ReturnToPool();
            return;
        }

        // Snap to the first point before the move chain starts, because each segment is tweened
        // from the current position.
        transform.position = pathPoints[0];

        pathIndex = 0;
        MoveToNextPosition();

        // The event starts at 0.3 scale and grows to full size over the whole drop time.
        transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);

        transform.DOScale(1f, Game.Levels[Game.SelectedLevel].eventVerticalDropTime).SetEase(Ease.InSine);
    }

    void BeginRotating(float degrees, float speedMultiplier, SongEvent.EventType t)
    {
        // The sign of the speed multiplier sets which way the rotation starts. After this only its
        // magnitude is used as the speed.
        if (speedMultiplier > 0)
        {
            lastRotationDegrees = -degrees;
        }
        else
        {
            lastRotationDegrees = degrees;
        }

        lastRotationSpeedMultiplier = Mathf.Abs(speedMultiplier);

        Vector3 rotateDestination = Vector3.zero;
        rotateDestination.z = lastRotationDegrees;

        Vector3 backRotateDestination = Vector3.zero;
        backRotateDestination.z = -lastRotationDegrees;

        // The speed-based tween treats this value as degrees per second. For example, a multiplier
        // of 0.5 gives 100 degrees per second.
        float lerpedRotateSpeed = ROTATE_SPEED * lastRotationSpeedMultiplier;


        // Any swing other than a full 360 degrees goes back and forth through Rotate and
        // RotateBack. A full 360 spins continuously through RotateAgain.
        if (Mathf.Abs(degrees) != 360f)
        {
            Rotate();
        }
        else if (t == SongEvent.EventType.Icon)
        {
            iconTexture.transform.DOLocalRotate(rotateDestination, lerpedRotateSpeed, RotateMode.LocalAxisAdd).SetEase(Ease.Linear).SetSpeedBased(true).OnComplete(RotateAgain);
        }
        else if (t == SongEvent.EventType.Lyric)
        {
            lyricLabel.transform.DOLocalRotate(rotateDestination, lerpedRotateSpeed, RotateMode.LocalAxisAdd).SetEase(Ease.Linear).SetSpeedBased(true).OnComplete(RotateAgain);
        }
    }

    void RotateAgain()
    {
        // This reads the icon's angles even when the current type is Lyric. Only x and y are
        // carried over; z is replaced.
        Vector3 rotateDestination = iconTexture.transform.localEulerAngles;
        rotateDestination.z = lastRotationDegrees;

        //rotating botha gain!!!

        if (currentType == SongEvent.EventType.Icon)
        {
            iconTexture.transform.DOLocalRotate(rotateDestination, ROTATE_SPEED * lastRotationSpeedMultiplier, RotateMode.LocalAxisAdd).SetEase(Ease.Linear).SetSpeedBased(true).SetRelative(true).OnComplete(RotateAgain);
        }
        else if(currentType == SongEvent.EventType.Lyric)
        {
            lyricLabel.transform.DOLocalRotate(rotateDestination, ROTATE_SPEED * lastRotationSpeedMultiplier, RotateMode.LocalAxisAdd).SetEase(Ease.Linear).SetSpeedBased(true).SetRelative(true).OnComplete(RotateAgain);
        }
           
    }

    /// <summary>
    /// Rotates the lyric or icon to the current rotation target.
    /// </summary>
    void Rotate()
    {
        Vector3 rotateDestination = Vector3.zero;
        rotateDestination.z = lastRotationDegrees;


        float lerpedRotateSpeed = ROTATE_SPEED * lastRotationSpeedMultiplier;

        if (currentType == SongEvent.EventType.Icon)
        {
            iconTexture.transform.DOLocalRotate(rotateDestination, lerpedRotateSpeed, RotateMode.LocalAxisAdd).SetEase(Ease.Linear).SetSpeedBased(true).OnComplete(RotateBack);
        }
        else if (currentType == SongEvent.EventType.Lyric)
        {
            lyricLabel.transform.DOLocalRotate(rotateDestination, lerpedRotateSpeed, RotateMode.LocalAxisAdd).SetEase(Ease.Linear).SetSpeedBased(true).OnComplete(RotateBack);
        }
     
    }

    /// <summary>
    /// Reverses the rotation target and rotates the lyric or icon toward it.
    /// </summary>
    void RotateBack()
    {
        // Flipping the sign on each half swing makes the tween alternate direction, so the object
        // sweeps between the two extremes.
        lastRotationDegrees = -lastRotationDegrees;

        Vector3 rotateDestination = Vector3.zero;

        rotateDestination.z = lastRotationDegrees;

        float lerpedRotateSpeed = ROTATE_SPEED * lastRotationSpeedMultiplier;

        if (currentType == SongEvent.EventType.Icon)
        {
            iconTexture.transform.DOLocalRotate(rotateDestination, lerpedRotateSpeed, RotateMode.LocalAxisAdd).SetEase(Ease.Linear).SetSpeedBased(true).OnComplete(Rotate);
        }
        else if (currentType == SongEvent.EventType.Lyric)
        {
            lyricLabel.transform.DOLocalRotate(rotateDestination, lerpedRotateSpeed, RotateMode.LocalAxisAdd).SetEase(Ease.Linear).SetSpeedBased(true).OnComplete(Rotate);
        }

    }

    /// <summary>
    /// Start the pulsing of the lyric or icon image.
    /// </summary>
    void BeginPulsing()
    {
        if (currentType == SongEvent.EventType.Icon)
        {
            // The scale tween is speed based, so PULSE_SPEED is a rate rather than a duration.
            // With 999 yoyo loops the pulse keeps running until the tweens are killed.
            iconTexture.transform.DOScale(startIconScale.x * lastPulseSize, PULSE_SPEED).SetEase(Ease.Linear).SetSpeedBased(true).SetLoops(999, LoopType.Yoyo);
        }
        else if (currentType == SongEvent.EventType.Lyric)
        {
            lyricLabel.transform.DOScale(1f * lastPulseSize, PULSE_SPEED).SetEase(Ease.Linear).SetSpeedBased(true).SetLoops(999, LoopType.Yoyo);
        }

    }

    /// <summary>
    /// Moves to next position in path.
    /// </summary>
    void MoveToNextPosition()
    {


        pathIndex++;

        // The point at pathIndex is still the target of this move. Once the index reaches the
        // last point, the move to it ends the chain and calls HitTheFloor instead of carrying on.
        // On a two-point path this is true on the first call.
        if (pathIndex >= pathPoints.Length - 1)
        {
            _BGANIMATIONDEBUGGER.Instance.SetExtraText("Hit syncline at: " + GamePlay.MusicPlayer.time.ToString("n4")  + "\nExpected SyncTime:" + expectedNeedleTime.ToString("n4"));
            transform.DOMove(pathPoints[pathIndex], CalculateMoveTime(), false).SetEase(Ease.Linear).OnComplete(HitTheFloor);
        }
        else
        {
            transform.DOMove(pathPoints[pathIndex], CalculateMoveTime(), false).SetEase(Ease.Linear).OnComplete(MoveToNextPosition);
        }
    }

    void LateUpdate()
    {

        if (doFlicker)
        {
            //on
            if (lastFlickerOffTime == 0)
            {
                // lastFlickerOnTime begins at 0, so the first check compares against the whole run
                // time of the game and passes at once.
                if (Time.time - lastFlickerOnTime > flickerOffTime)
                {

                    if (currentType == SongEvent.EventType.Icon)
                    {
                        lastFlickerOnTime = 0f;
                        lastFlickerOffTime = Time.time;
                        iconTexture.alpha = 1f;
                    }
                    else if (currentType == SongEvent.EventType.Lyric)
                    {
                        lastFlickerOnTime = 0f;
                        lastFlickerOffTime = Time.time;
                        lyricLabel.alpha = 1f;
                    }
                }
            }

                //off
            else if (lastFlickerOnTime == 0)
            {
                if (Time.time - lastFlickerOffTime > flickerOnTime)
                {
                    if (currentType == SongEvent.EventType.Icon)
                    {
                        lastFlickerOffTime = 0f;
                        lastFlickerOnTime = Time.time;
                        iconTexture.alpha = 0.25f;
                    }
                    else if(currentType == SongEvent.EventType.Lyric)
                    {
                        lastFlickerOffTime = 0f;
                        lastFlickerOnTime = Time.time;
                        lyricLabel.alpha = 0.25f;
                    }
                }
            }
        }
    }


    void HitTheFloor()
    {
        GamePlay.Instance.HandleHitFloor(transform.position);

        ReturnToPool();

    }

    float CalculateMoveTime()
    {
        float totalDropTime = Game.Levels[Game.SelectedLevel].eventVerticalDropTime;
        // The path length is measured from the first point to the second-to-last point, on the y
        // axis only, so the moves up to that point add up to eventVerticalDropTime. For example, a
        // drop time of 2 and points at y 10, 6 and 0 (with a final point after them) give 1.2 for
        // the first segment and 0.8 for the second. The last segment is timed on the same scale,
        // so it runs past the drop time. A two-point path is measured to its last point, so its one
        // move takes the drop time.
        float overallDistance = Vector3.Distance(new Vector3(0, pathPoints[0].y, 0), new Vector3(0, pathPoints[Math.Max(pathPoints.Length - 2, 1)].y, 0));

        // Needs pathIndex of at least 1, which MoveToNextPosition ensures by incrementing before
        // it calls this. If every measured point has the same y, the overall distance is zero and
        // the time divides by zero.
        float currentDistance = Vector3.Distance(new Vector3(0, pathPoints[pathIndex - 1].y, 0), new Vector3(0, pathPoints[pathIndex].y, 0));

        return (currentDistance / overallDistance) * totalDropTime;
    }

    void SetIconImage(string _iconName)
    {
        AtlasReader.Icon _iconData = gameplay.GetIconData(_iconName);
        Texture _iconAtlas = gameplay.GetIconAtlas();
        // If the icon data or the atlas is missing, the event goes back to the pool, and StartEvent
        // stops there.
        if (_iconData == null || _iconAtlas == null)
        {
            Debug.LogError("Problem assigning icon image to song event. Icon Name: " + _iconName + "   MusicTime: " + GamePlay.MusicPlayer.time + "     Data: " + _iconData + " Atlas Image: " + _iconAtlas);
            ReturnToPool();
            return;
        }
        iconTexture.uvRect = _iconData.UVRect;
        iconTexture.mainTexture = _iconAtlas;
    }

    public void ReturnToPool()
    {
        DOTween.Kill(transform, false);
        DOTween.Kill(lyricLabel.transform, false);
        DOTween.Kill(iconTexture.transform, false);
        
        // The object is deactivated before its transform is reset. Children are given a 2 degree z
        // rotation, not the identity.
        gameObject.SetActive(false);
        // This requires a parent; the object parks at the parent's position while it waits in the
        // pool.
        transform.position = transform.parent.position;
        foreach (Transform child in transform)
        {
            child.localRotation = Quaternion.Euler(new Vector3(0, 0, 2));
        }


        pathIndex = 0;
    }
}
