/*
 * Tracks continuous play time and rest breaks with static timers, counted in wall-clock seconds
 * since this component's Start. Play time restarts after a break ends, when the app returns from
 * more than five minutes in the background, or when the reward is claimed. ShouldUserTakeABreak
 * and GetTimeUntilBreak compare play time against the thirty-minute limit. A break counts as
 * completed only if ResumeFromBreak runs thirty to sixty minutes after StartTakingBreak while
 * userIsTakingABreak is set.
 */
using System;
using UnityEngine;

public class TimeManager : MonoBehaviour
{
	private static DateTime m_StartTime;
	private static float consecutivePlayTimeStarted;
	private static float breakStartTime;
    public static bool userIsTakingABreak;
	private static float minimizedAppAtTime;
	private static bool userCompletedBreak;

	public static float min5 = 300;
	public static float min30 = 1800;
	public static float min60 = 3600;

	private void Start()
	{
		m_StartTime = DateTime.Now;

	}

    /// <summary>
    /// Uses DateTime.Now rather than Unity's clock, so time spent paused in the background still
    /// counts.
    /// </summary>
    public static float realtimeSinceStartup
    {
        get
        {
            TimeSpan ts = DateTime.Now.Subtract(m_StartTime);

            return (float)ts.TotalSeconds;
        }
    }

	public static void StartTakingBreak()
	{
		breakStartTime = realtimeSinceStartup;
	}

	public static void CancelBreak()
	{
		breakStartTime = 0;
		consecutivePlayTimeStarted = realtimeSinceStartup;
		userIsTakingABreak = false;
		userCompletedBreak = false;
	}

	/// <summary>
	/// Unity passes true when the app is paused. On resume, an absence of more than 300 seconds
	/// counts as a rest and restarts play time.
	/// </summary>
	private void OnApplicationPause(bool appLosingFocus)
	{
		if (!appLosingFocus)
		{
			if (!userIsTakingABreak)
			{
				if (realtimeSinceStartup - minimizedAppAtTime > min5)
				{
					consecutivePlayTimeStarted = realtimeSinceStartup;
				}
			}
		}
		else
		{
			minimizedAppAtTime = realtimeSinceStartup;
		}

	}

	/// <summary>
	/// Outside a break, a gap of 5 to under 30 minutes since breakStartTime restarts play time.
	/// Inside a break, resuming 2400 seconds after its start completes it, while resuming after 900
	/// or 4000 seconds only resets the timers.
	/// </summary>
	public static void ResumeFromBreak()
	{
		if (!userIsTakingABreak)
		{
			if ((realtimeSinceStartup - breakStartTime) >= min5)
			{
				if (((realtimeSinceStartup - breakStartTime) < min30))
				{
					userIsTakingABreak = false;
					breakStartTime = 0;
					consecutivePlayTimeStarted = realtimeSinceStartup;
				}

			}
		}
		else
		{
			if (breakStartTime > 0)
			{
				if ((realtimeSinceStartup - breakStartTime) >= min30 && (realtimeSinceStartup - breakStartTime) < min60)
				{
					// completed break
					breakStartTime = 0;
					consecutivePlayTimeStarted = realtimeSinceStartup;
					userCompletedBreak = true;
					userIsTakingABreak = false;
					Debug.Log("User COMPLETED THE BREAK!!!");

				}
				else
				{
					userCompletedBreak = false;
					userIsTakingABreak = false;
					consecutivePlayTimeStarted = realtimeSinceStartup;
					breakStartTime = 0;
				}
			}
		}
	}


	public static bool DidUserCompleteBreak()
	{
		return userCompletedBreak;
	}

	public static string GetTimeUntilBreakEnds()
	{
		// Counts down from 1800 seconds and stops at zero: a break started 600 seconds ago shows
		// "20:00", and one older than 1800 seconds shows "0:00".
		TimeSpan timeLeft = new TimeSpan(0, 0, Mathf.Clamp(((int)min30 - (int)(realtimeSinceStartup - breakStartTime)), 0, 9999999));
		return string.Format("{0}:{1:00}", (int)timeLeft.TotalMinutes, timeLeft.Seconds);
	}

	public static string GetTimeUntilBreak()
	{
		TimeSpan timeLeft = new TimeSpan(0, 0, Mathf.Clamp(((int)min30 - (int)(realtimeSinceStartup - consecutivePlayTimeStarted)), 0, 9999999));
		return string.Format("{0}:{1:00}", (int)timeLeft.TotalMinutes, timeLeft.Seconds);

	}

	public static void BreakRewardComplete()
	{
		userCompletedBreak = false;
		userIsTakingABreak = false;
		consecutivePlayTimeStarted = realtimeSinceStartup;
		breakStartTime = 0;
	}

	[Obsolete("This method should no longer be used, use BreakRewardComplete instead.")]
	public static void ResetConsecutivePlayTimer()
	{
		userCompletedBreak = false;
		userIsTakingABreak = false;
		consecutivePlayTimeStarted = realtimeSinceStartup;
		breakStartTime = 0;
	}

	public static bool ShouldUserTakeABreak()
	{
		if (realtimeSinceStartup - consecutivePlayTimeStarted >= min30)
		{
			return true;
		}
		else
		{
			return false;
		}
	}
}
