/*
 * Shows the game's waiting dialog when the ad SDK is about to show a reward video and hides it
 * when that video closes, using static SDK events hooked in Start.
 */
using UnityEngine;

public class AutomaticWaitDialog : MonoBehaviour {

	// Use this for initialization
	void Start () 
    {
        ChartboostSDK.Chartboost.willShowRewardVideo += HandlewillShowRewardVideo;
        ChartboostSDK.Chartboost.didCloseRewardedVideo += HandledidCloseRewardedVideo;

	}

    void HandledidCloseRewardedVideo(ChartboostSDK.CBLocation obj)
    {
        Game.Instance.HideWaitingDialog();
    }

    void HandlewillShowRewardVideo()
    {
        Game.Instance.ShowWaitingDialog("This might take a while.\nPlease wait.");
    }
}
