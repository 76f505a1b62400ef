using UnityEngine;


/// <summary>
/// SongEvent is the base clas that holds data that the app uses to optimize moving time events appropriately.
/// </summary>
[System.Serializable]
public class SongEvent 
{
    /// <summary>
    /// The controller only displays Lyric and Icon. Any other type sends the event back to the
    /// pool.
    /// </summary>
    public enum EventType
    {
        Lyric,
        Icon,
        Action
    }

    /// <summary>
    /// The event type. Either lyric or icon.
    /// </summary>
    public EventType
        type;

    /// <summary>
    /// The value. Lyric text or icon name
    /// </summary>
    public string
        value;

    /// <summary>
    /// The time value song event at appear at top of screen.
    /// </summary>
    public float
        syncTime;

    /// <summary>
    /// The column or "lane" that event will appear in.
    /// </summary>
    public int
        column;

    /// <summary>
    /// The color of the lyric text or icon image.
    /// </summary>
    public Color
        color;

    /// <summary>
    /// The name of the icon that is award for collecting this lyric or icon. Expected to be allocated from the same icon set as the "value" unless it is left as empty.
    /// </summary>
    public string
        iconPop;

    /// <summary>
    /// The time that the icon pop is held the "iconPop" icon is on screen before disappearing.
    /// </summary>
    public float
        iconPopTime;

    /// <summary>
    /// The degrees to rotate (back and forth) the icon/lyric image. Sticky.
    /// </summary>
    public float
        rotateDegrees,

        /// <summary>
        ///Rotation Speed. Also Sticky.
        /// </summary>
        rotateSpeedMultiplier;

    /// <summary>
    /// If true event icon/lyric will shimmer. Also Sticky.
    /// </summary>
    public bool
        shimmer;

    /// <summary>
    /// The speed of pulse (a negative number to start pulse smaller when dropping and a positive number to start pulse bigger when dropping). Also Sticky.
    /// </summary>
    public float
        pulse;


    /// <summary>
    /// An oversize, and a pulse, of 1 means no change. A tilt of 0, or a flicker on or off time of
    /// 0, turns that effect off.
    /// </summary>
    public float
        oversize,

        tilt,

        flickerOn,
        flickerOff;


  

    //constructors
    public SongEvent()
    {
      type = EventType.Lyric;
      value = "Undefined Word";
      syncTime = 3f;
    }

    /// <summary>
    /// The column parameter comes before the color here, while the fields are assigned in a
    /// different order.
    /// </summary>
    public SongEvent(EventType Type, string Value, float SyncTime, int Column, Color ColorTint, string IconPop, float IconPopTime, float RotateDegrees, float RotateSpeedMultiplier, bool Shimmer, float Pulse, float Oversize, float Tilt, float FlickerOn, float FlickerOff)
    {
      type = Type;
      value = Value;
      syncTime = SyncTime;
      color = ColorTint;
      iconPop = IconPop;
      iconPopTime = IconPopTime;
      rotateDegrees = RotateDegrees;
      rotateSpeedMultiplier = RotateSpeedMultiplier;
      shimmer = Shimmer;
      pulse = Pulse;
      column = Column;
      oversize = Oversize;
      tilt = Tilt;
      flickerOn = FlickerOn;
      flickerOff = FlickerOff;
    }
}
