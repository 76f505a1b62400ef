/*
 * Posts form data to a fixed server address in a coroutine and passes the response text to a
 * callback. Instance uses the component found in the scene, or creates a game object that hosts a
 * new one. A request is skipped when there is no network or InternetVerifier does not confirm the
 * connection, and by default when there is no valid Facebook session. The callback runs only on
 * success.
 */
using UnityEngine;
using System.Collections;
using Prime31;

public class ServerController : MonoBehaviour
{
	#region Singleton
	private static ServerController _instance;
	public static ServerController Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType(typeof(ServerController)) as ServerController;
				if (_instance == null)
				{
					var go = new GameObject("Server Controller");
					_instance = go.AddComponent<ServerController>();
				}
			}
			
			return _instance;
		}
	}
	#endregion Singleton

	private static string serverURL = "https://gameserver.example/fb.php";

	public void CallFacebookServer(WWWForm postData, System.Action<string> onFinished)
	{
		// A Facebook login is required by default.
		CallFacebookServer(postData, onFinished, true);
	}

	public void CallFacebookServer(WWWForm postData, System.Action<string> onFinished, bool requireFacebookLogin)
	{
		StartCoroutine(DoCallFacebookServer(postData, onFinished, requireFacebookLogin));
	}

	IEnumerator DoCallFacebookServer(WWWForm postData, System.Action<string> onFinished, bool requireFacebookLogin)
	{
		if (Application.internetReachability != NetworkReachability.NotReachable&&InternetVerifier.Instance.isNetVerified())
		{
			bool loggedIn = FacebookAndroid.isSessionValid();

			if (requireFacebookLogin && !loggedIn)
			{
				// Leaves without a log entry or a callback.
				yield break;
			}

			if (postData != null)
			{
				WWW query = new WWW(serverURL, postData);
				yield return query;

				// An empty error string means the request succeeded.
				if (string.IsNullOrEmpty(query.error))
				{
					if (onFinished != null)
					{
						onFinished(query.text);
					}
				}
				else
				{
					Debug.LogError("Server Error: " + query.error);
				}

				query.Dispose();
			}
			else
			{
				Debug.LogError("Cannot call server because postData is not defined.");
			}
		}
		else
		{
			Debug.LogError("Cannot communicate with server because we are either not logged in to facebook, or we have no internet connection.");
		}
	}
}
