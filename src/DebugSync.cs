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

    void HandleSyncDebug(float arg1, float arg2)
    {
        // Shows the first value, the second value and their difference, for example "1.5 synced at
        // 1.48 (∂=0.02)".
        label.text = arg1.ToString() + " synced at " + arg2.ToString() + " (∂=" + (arg1 - arg2).ToString() + ")";
    }
}
