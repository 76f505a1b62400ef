/*
 * Holds one serializable timed action: which kind of action it is, a string value for it, and the
 * time it is synced to.
 */
using UnityEngine;

[System.Serializable]
public class ActionEvent
{
    public enum EventType
    {
        None,
        ChangeDifficulty,
        SetCheckpoint,
        DropCoin,
        SetTime,
        EndTime,
        BackgroundAnimation,
        FloorAnimation
    }

    public EventType
        type;

    public string
        value;

    public float
        syncTime;



    //constructors
    public ActionEvent()
    {
        // The type is not set here, so it stays None, the enum's first member.
        value = "Undefined Word";
        syncTime = 3f;
    }

    public ActionEvent(string Value, float SyncTime, EventType Type)
    {
        value = Value;
        syncTime = SyncTime;
        type = Type;
    }
}
