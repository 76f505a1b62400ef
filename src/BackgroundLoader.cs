/*
 * Defines serializable background data and a loader singleton that creates itself when the scene
 * has none. The data holds an image, an atlas, and animated sprite objects, each with a position,
 * frame rate, frames and size. LoadBackground runs DoLoadBackground on that instance.
 * FinishedLoadingBackground, used as a callback, stores a BackgroundData result in
 * LoadedBackground and logs a string result as an error.
 */
using System;
using UnityEngine;

[Serializable]
public class BackgroundAnimationObject
{
	public Vector3 position;
	public int framesPerSecond;
	public Sprite[] frames;
	public Vector2 size;
}

[Serializable]
public class BackgroundData
{
	public Texture bgImage;
	public Texture2D animationAtlas;
	public BackgroundAnimationObject[] animationObjects;
}

public partial class BackgroundLoader : MonoBehaviour
{
	static private BackgroundLoader instance;

	static BackgroundData _loadedBackground = null;
	static public BackgroundData LoadedBackground {
		get { return _loadedBackground; }
	}

	static public BackgroundLoader Instance {
		get {

			if (instance == null) {
				instance = FindObjectOfType<BackgroundLoader> ();
				if (instance == null) {
					var loader = new GameObject ("BackgroundLoader");
					instance = loader.AddComponent<BackgroundLoader> ();
				}
			}

			return instance;
		}
	}

	public UnityEngine.Object[] bundleFiles;
	public BackgroundData loadedBackground;

	/// <summary>
	/// Results of any other type are ignored. res must not be null, since GetType is called on it.
	/// </summary>
	public void FinishedLoadingBackground (object res)
	{
		if (res.GetType () == typeof(string)) {
			Debug.LogError (string.Concat ("FinishedLoadingBackground Error: ", (string)res));       
		}

		if (res.GetType () == typeof(BackgroundData)) {
			_loadedBackground = (BackgroundData)res;
		}
	}

	static public void LoadBackground (string backgroundName, Action<object> onFinished)
	{
		Instance.StartCoroutine (Instance.DoLoadBackground (backgroundName, onFinished));
	}
}
