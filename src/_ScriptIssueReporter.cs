using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Collects problems found in a level's data while it loads (song event script, clips, bundles,
/// enemy names) and logs each one as a warning.
/// </summary>
public static class _ScriptIssueReporter
{
	public static readonly List<string> Issues = new List<string>();

	public static void AddIssue(string issue)
	{
		Issues.Add(issue);
		Debug.LogWarning("Script issue: " + issue);
	}
}
