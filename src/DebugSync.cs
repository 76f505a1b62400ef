using UnityEngine;

public class DebugSync : MonoBehaviour
{

    #region inspector
    public UILabel label;
    #endregion

    void Start()
    {
        SongEventController.SyncDebug += HandleSyncDebug;
        label.text = string.Empty;
    }

    void OnDestroy()
    {
        SongEventController.SyncDebug -= HandleSyncDebug;
    }

    void HandleSyncDebug(float expectedTime, float musicTime)
    {
        // Shows the expected time, the music time and their difference, for example "1.5 synced at
        // 1.48 (∂=0.02)".
        label.text = expectedTime.ToString() + " synced at " + musicTime.ToString() + " (∂=" + (expectedTime - musicTime).ToString() + ")";
    }
}
