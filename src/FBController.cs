using System.Collections.Generic;
using Prime31;
using UnityEngine;

/// <summary>
/// The Facebook session: logs in through the Facebook plug-in, keeps the signed-in user in me (read
/// when scores are submitted) and tells Game how the login went.
/// </summary>
public class FBController : MonoBehaviour
{
	public class FacebookUser
	{
		public string userID;
		public string name;
	}

	public static FacebookUser me;

	bool loginForCoins;

	void OnEnable()
	{
		FacebookManager.sessionOpenedEvent += HandleSessionOpened;
	}

	void OnDisable()
	{
		FacebookManager.sessionOpenedEvent -= HandleSessionOpened;
	}

	/// <summary>
	/// The connect button: a plain login.
	/// </summary>
	public void Login()
	{
		StartLogin(false);
	}

	/// <summary>
	/// The connect-for-coins offer: only the first such login pays FACEBOOK_LOGIN_REWARD.
	/// </summary>
	public void LoginForCoins()
	{
		StartLogin(true);
	}

	void StartLogin(bool forCoins)
	{
		loginForCoins = forCoins;
		if (Application.internetReachability == NetworkReachability.NotReachable) {
			Game.Instance.FacebookLoginFailed("No internet connection.");
			return;
		}
		Game.Instance.OpenFBDialog();
		FacebookAndroid.login();
	}

	void HandleSessionOpened()
	{
		Facebook.instance.graphRequest("me", HTTPVerb.GET, null, (string error, object result) => {
			if (error != null) {
				Game.Instance.FacebookLoginFailed(error);
				return;
			}
			Dictionary<string, object> user = (Dictionary<string, object>)result;
			me = new FacebookUser();
			me.userID = (string)user["id"];
			me.name = (string)user["name"];

			if (loginForCoins) {
				int coins = Game.HasFacebookReward ? 0 : Game.FACEBOOK_LOGIN_REWARD;
				Game.HasFacebookReward = true;
				Game.Instance.FacebookLoginSuccessfulForCoins(me.name, coins);
			} else {
				Game.Instance.FacebookLoginSuccessful(me.name);
			}
		});
	}
}
