using UnityEngine;

/// <summary>
/// Logs each problem found in a level's data while it loads (song event script, clips, bundles,
/// enemy names) as a warning.
/// </summary>
public static class _ScriptIssueReporter
{
	public static void AddIssue(string issue)
	{
		Debug.LogWarning("Script issue: " + issue);
	}
}
