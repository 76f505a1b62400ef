using System.Collections.Generic;
using Prime31;
using UnityEngine;

/// <summary>
/// Per-level scores on Facebook: submits the player's score and fetches the friends' scores.
/// </summary>
public class Leaderboard : MonoBehaviour
{
	static Leaderboard instance;

	public static Leaderboard Instance {
		get {
			if (instance == null) {
				instance = FindObjectOfType<Leaderboard>();
			}
			return instance;
		}
	}

	public void SubmitScore(int score, int levelID)
	{
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters.Add("score", score);
		parameters.Add("level", levelID);
		Facebook.instance.graphRequest("me/scores", HTTPVerb.POST, parameters, (string error, object result) => {
			if (error != null) {
				Debug.LogError("Score for level " + levelID + " not submitted: " + error);
			}
		});
	}

	/// <summary>
	/// Logs each friend's score for the level, as a list of {"user": {"name"}, "score"}.
	/// </summary>
	public void GetFriendScores(int levelID)
	{
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters.Add("level", levelID);
		Facebook.instance.graphRequest("app/scores", HTTPVerb.GET, parameters, (string error, object result) => {
			if (error != null) {
				Debug.LogError("Friend scores for level " + levelID + " not fetched: " + error);
				return;
			}
			foreach (object entry in (System.Collections.IEnumerable)result) {
				Dictionary<string, object> score = (Dictionary<string, object>)entry;
				Dictionary<string, object> user = (Dictionary<string, object>)score["user"];
				Debug.Log("Level " + levelID + " friend score: " + user["name"] + " " + score["score"]);
			}
		});
	}
}
