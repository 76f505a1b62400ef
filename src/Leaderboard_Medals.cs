using System.Collections.Generic;
using Prime31;
using UnityEngine;

/// <summary>
/// The player's medals (one per battle won): shown on the title and medal screens, and submitted
/// to Facebook.
/// </summary>
public class Leaderboard_Medals : MonoBehaviour
{
	static Leaderboard_Medals instance;

	/// <summary>
	/// The scene's one (on the Leaderboard object).
	/// </summary>
	public static Leaderboard_Medals Instance {
		get {
			if (instance == null) {
				instance = FindObjectOfType<Leaderboard_Medals>();
			}
			return instance;
		}
	}

	[SerializeField]
	UILabel medalsLabel;

	static int MedalCount()
	{
		int medals = 0;
		for (int i = 0; i < Game.Levels.Count; i++) {
			if (Game.DidBeatLevel(i)) {
				medals++;
			}
		}
		return medals;
	}

	public void UpdateTitleDisplay()
	{
		if (medalsLabel != null) {
			medalsLabel.text = "MEDALS: " + MedalCount() + "/" + Game.Levels.Count;
		}
	}

	public void SubmitMedals()
	{
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters.Add("medals", MedalCount());
		Facebook.instance.graphRequest("me/medals", HTTPVerb.POST, parameters, (string error, object result) => {
			if (error != null) {
				Debug.LogError("Medals not submitted: " + error);
			}
		});
	}
}
