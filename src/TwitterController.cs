/*
 * Drives a single options button that switches between connecting to Twitter and logging out,
 * through the Android plugin. Start initialises the plugin when both keys are set and subscribes
 * to login success, which OnDestroy undoes. Each change of login state re-runs
 * HandleTwitterButtonStates to rewire the button.
 */
using UnityEngine;
using Prime31;
using System.Collections.Generic;


public class TwitterController : MonoBehaviour
{
	[SerializeField]
	private UIButtonMessage twitterOptionsButton;
	[SerializeField]
	private UILabel twitterOptionsButtonLabel;

	[SerializeField]
	private string appKey = "YOUR_TWITTER_CONSUMER_KEY";
	[SerializeField]
	private string secret = "YOUR_TWITTER_CONSUMER_SECRET";

	private void Start()
	{
		// setup our keys
		if (!string.IsNullOrEmpty(appKey) && !string.IsNullOrEmpty(secret))
		{
			TwitterAndroid.init(appKey, secret, "twitterplugin");
		}

		Prime31.TwitterManager.loginSucceededEvent += HandleloginSucceededEvent;

		HandleTwitterButtonStates();
	}

	private void OnDestroy()
	{
		Prime31.TwitterManager.loginSucceededEvent -= HandleloginSucceededEvent;
	}

	/// <summary>
	/// Logs an analytics event carrying the user name, passes the name to Game, then switches the
	/// button to its log-out state.
	/// </summary>
	private void HandleloginSucceededEvent(string obj)
	{
		Dictionary<string, string> parameters = new Dictionary<string, string>();

		parameters.Add("userName", obj);

		Prime31.FlurryAnalytics.logEvent("Twitter Login", parameters, false);

		Game.Instance.TwitterLoginSuccessful(obj);
		HandleTwitterButtonStates();
	}

	/// <summary>
	/// The button calls these methods by name on this GameObject, so renaming LogInToTwitter or
	/// LogOutOfTwitter breaks it.
	/// </summary>
	private void HandleTwitterButtonStates()
	{
		if (TwitterAndroid.isLoggedIn())
		{
			twitterOptionsButtonLabel.text = "LOG OUT";
			twitterOptionsButton.functionName = "LogOutOfTwitter";
			twitterOptionsButton.target = gameObject;
			twitterOptionsButton.argumentToSend = UIButtonMessage.ArgumentType.None;
		}
		else
		{
			twitterOptionsButtonLabel.text = "CONNECT";
			twitterOptionsButton.functionName = "LogInToTwitter";
			twitterOptionsButton.target = gameObject;
			twitterOptionsButton.argumentToSend = UIButtonMessage.ArgumentType.None;
		}
	}

	public void LogInToTwitter()
	{
		TwitterAndroid.showLoginDialog(false);
	}

	public void LogOutOfTwitter()
	{
		// Logout takes two steps: when the confirmation dialog is accepted, it calls
		// DoLogOutOfTwitter by name on this GameObject.
		Game.Instance.ShowConfirmationDialog("Are you sure you want to log out of Twitter? You earn 2 coins each day you tweet.", "DoLogOutOfTwitter", gameObject, null, UIButtonMessage.ArgumentType.None, true);
	}

	public void DoLogOutOfTwitter()
	{
		Game.Instance.CloseConfirmationDialog();
		TwitterAndroid.logout();
		HandleTwitterButtonStates();
	}

}
