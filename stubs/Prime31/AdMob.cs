// Stand-in for Prime31's AdMob plug-in (AdMobAndroid, AdMobAndroidAd, AdMobAdPlacement): the banner is logged.
using UnityEngine;

namespace Prime31
{
    public enum AdMobAndroidAd { smartBanner }

    public enum AdMobAdPlacement { TopCenter }

    public static class AdMobAndroid
    {
        public static void createBanner(string adUnitId, AdMobAndroidAd type, AdMobAdPlacement placement) => Debug.Log($"AdMob: {type} banner shown at {placement}");

        public static void destroyBanner() => Debug.Log("AdMob: banner removed");
    }
}
