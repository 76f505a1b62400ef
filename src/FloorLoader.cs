/*
 * Loads a named floor from a local asset bundle and turns its JSON manifest into a FloorData.
 * LoadFloor runs the DoLoadFloor coroutine on a singleton that is found or created on demand.
 * DoLoadFloor reads the bundle, takes its assets, and fills image, sprite, position, size and
 * collider points from the manifest keys present. The result goes to the caller's callback.
 * Passing FinishedLoadingFloor as that callback stores it in the static LoadedFloor.
 */
using System;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using JsonFx.Json;

/// <summary>
/// Fields whose manifest key is absent keep their defaults: null references, zero vectors, null
/// collider array.
/// </summary>
[Serializable]
public class FloorData {

	public Texture floorImage;
	public Sprite floorSprite;
	public Vector3 position;
	public Vector2 size;

	public Vector2[] colliderPoints;
}

public class FloorLoader : MonoBehaviour {

	static FloorLoader instance;

	public UnityEngine.Object[] bundleFiles;

	/// <summary>
	/// Set only by FinishedLoadingFloor and cleared at the start of each DoLoadFloor.
	/// </summary>
	static FloorData _loadedFloor = null;

	/// <summary>
	/// Set by DoLoadFloor on success, separately from the static copy.
	/// </summary>
	public FloorData loadedFloor;

	public static FloorData LoadedFloor {
		get {
			return _loadedFloor;
		}
	}

	/// <summary>
	/// Reuses a FloorLoader in the scene if there is one, otherwise creates a GameObject to host
	/// it.
	/// </summary>
	public static FloorLoader Instance {
		get {

			if (instance == null) {
				instance = UnityEngine.Object.FindObjectOfType<FloorLoader> ();
				if (instance == null) {
					GameObject singletonObject = new GameObject ("FloorLoader");
					instance = singletonObject.AddComponent<FloorLoader> ();
				}
			}

			return instance;
		}
	}

	public void FinishedLoadingFloor(object res){

		// Matches exact runtime types: a string is logged as an error, a FloorData is stored, and
		// anything else is ignored.
		if (res.GetType () == typeof(string)) {

			Debug.LogError ("FinishedLoadingFloor Error: " + ((string)res));

		} else if (res.GetType () == typeof(FloorData)) {

			_loadedFloor = (FloorData)res;
		}
	}

	public static void LoadFloor(string floorName, Action<object> onFinished){

		Instance.StartCoroutine (Instance.DoLoadFloor (floorName, onFinished));
	}

	public IEnumerator DoLoadFloor(string floorName, Action<object> onFinished){

		// Cleared first, so a failed load leaves no earlier floor behind.
		bundleFiles = null;
		_loadedFloor = null;
		loadedFloor = null;

		string extension = ".floor_android";

		string url = "file://" + Application.persistentDataPath + "/" + floorName.Replace(" ", string.Empty) + extension;

		using (var query = new WWW(url)) {

			yield return query;
			
			// Only a load with no error yields a FloorData; on error onFinished gets the error
			// message, and on a null manifest it is never called.
			if (string.IsNullOrEmpty(query.error)) {

				var bundle = query.assetBundle;
				TextAsset manifest = (TextAsset)bundle.mainAsset;

				if (manifest != null) {

					Debug.Log (manifest.text);

					FloorData floorData = new FloorData();

					Dictionary<string, object> manifestData = JsonReader.Deserialize (manifest.text) as Dictionary<string, object>;

					bundleFiles = bundle.LoadAll();
					// Unloading with false frees the bundle but keeps the assets just taken by
					// LoadAll.
					bundle.Unload(false);

					if (manifestData.ContainsKey ("FloorTexture")) {
						floorData.floorImage = (Texture)bundleFiles.FirstOrDefault (s => s.name == (string)manifestData ["FloorTexture"] && s is Texture);
					}

					if (manifestData.ContainsKey ("FloorSprite")) {
						// Needs the exact type Sprite; if no asset matches, the field stays null.
						floorData.floorSprite = (Sprite)bundleFiles.FirstOrDefault (s => s.name == (string)manifestData ["FloorSprite"] && s.GetType() == typeof(Sprite));
					}

					if (manifestData.ContainsKey ("position")) {
						Dictionary<string, object> posData = manifestData ["position"] as Dictionary<string, object>;
						// Convert.ToSingle accepts whatever numeric type the JSON reader produced.
						floorData.position = new Vector3 (Convert.ToSingle (posData ["x"]), Convert.ToSingle (posData ["y"]), Convert.ToSingle (posData ["z"]));
					}

					if (manifestData.ContainsKey ("size")) {
						Dictionary<string, object> sizeData = manifestData ["size"] as Dictionary<string, object>;
						floorData.size = new Vector2 (Convert.ToSingle (sizeData ["x"]), Convert.ToSingle (sizeData ["y"]));
					}

					if (manifestData.ContainsKey ("ColliderPoints")) {
						// Expects an array of objects, each with x and y.
						Dictionary<string, object>[] colliderData = manifestData ["ColliderPoints"] as Dictionary<string, object>[];
						List<Vector2> colliderPoints = new List<Vector2> ();
						foreach (Dictionary<string, object> point in colliderData) {
							colliderPoints.Add (new Vector2 (Convert.ToSingle (point ["x"]), Convert.ToSingle (point ["y"])));
						}
						floorData.colliderPoints = colliderPoints.ToArray ();
					}

					loadedFloor = floorData;

					if(onFinished != null)
						onFinished(floorData);

				} else {
					bundle.Unload(false);
				}

			} else {
				Debug.LogError (query.error);
				if(onFinished != null)
					onFinished(query.error);
			}
			query.Dispose ();
		}

	}
}
