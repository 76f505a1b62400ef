// Stand-in for ChartboostSDK.Chartboost: ads are cached (online only) and only cached ones are shown; a shown rewarded video completes with its reward after about a second.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ChartboostSDK
{
    public static class Chartboost
    {
        public const int RewardAmount = 10;  // coins a completed rewarded video reports
        const float VideoSeconds = 1f;       // game time a rewarded video plays

        static readonly HashSet<CBLocation> cachedVideos = new HashSet<CBLocation>();
        static readonly HashSet<CBLocation> cachedInterstitials = new HashSet<CBLocation>();

        public static event Action<CBLocation> didCacheRewardedVideo;
        public static event Action willShowRewardVideo;
        public static event Action<CBLocation> didDisplayRewardedVideo;
        public static event Action<CBLocation, int> didCompleteRewardedVideo;
        public static event Action<CBLocation> didDismissRewardedVideo;
        public static event Action<CBLocation> didCloseRewardedVideo;
        public static event Action<CBLocation, CBImpressionError> didFailToLoadRewardedVideo;

        public static void setShouldRequestInterstitialsInFirstSession(bool shouldRequest) { }

        public static bool hasInterstitial(CBLocation location) => cachedInterstitials.Contains(location);

        public static void cacheInterstitial(CBLocation location)
        {
            if (!Player.Offline) cachedInterstitials.Add(location);
        }

        public static void showInterstitial(CBLocation location)
        {
            Debug.Log(cachedInterstitials.Remove(location) ? "Chartboost: interstitial shown and closed at " + location : "Chartboost: no interstitial cached at " + location);
        }

        public static bool hasRewardedVideo(CBLocation location) => cachedVideos.Contains(location);

        public static void cacheRewardedVideo(CBLocation location)
        {
            After(0f, () =>
            {
                if (Player.Offline) { didFailToLoadRewardedVideo?.Invoke(location, CBImpressionError.InternetUnavailable); return; }
                cachedVideos.Add(location);
                didCacheRewardedVideo?.Invoke(location);
            });
        }

        // Shows a cached video: will-show and display next frame, then after VideoSeconds complete (with the reward), dismiss and close.
        public static void showRewardedVideo(CBLocation location)
        {
            if (!cachedVideos.Remove(location))
            {
                After(0f, () => didFailToLoadRewardedVideo?.Invoke(location, CBImpressionError.NoAdFound));
                return;
            }
            Debug.Log("Chartboost: rewarded video shown at " + location);
            After(0f, () =>
            {
                willShowRewardVideo?.Invoke();
                didDisplayRewardedVideo?.Invoke(location);
            });
            After(VideoSeconds, () =>
            {
                Debug.Log("Chartboost: rewarded video completed at " + location + ", reward " + RewardAmount);
                didCompleteRewardedVideo?.Invoke(location, RewardAmount);
                didDismissRewardedVideo?.Invoke(location);
                didCloseRewardedVideo?.Invoke(location);
            });
        }

        // Answers arrive later on the frame loop, as the Prime31 stand-ins' do.
        static void After(float seconds, Action answer) { Prime31.Later.Run(seconds, answer); }
    }
}
