using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using JsonFx.Json;

public partial class BackgroundLoader : MonoBehaviour
{
	/// <summary>
	/// Loads "<name without spaces>.background_android", a downloaded copy in persistentDataPath
	/// first, else the one shipped in the APK. Its main asset is a JSON manifest naming the
	/// background texture, the animation atlas and the animation objects (position, size,
	/// framesPerSecond and the sprite names of their frames). onFinished gets the BackgroundData,
	/// or the load error as a string.
	/// </summary>
	public IEnumerator DoLoadBackground(string backgroundName, Action<object> onFinished)
	{
		// Clearing both the static and instance copies first means LoadedBackground reads null
		// while a load is in progress.
		bundleFiles = null;
		_loadedBackground = null;
		loadedBackground = null;

		string fileName = backgroundName.Replace(" ", string.Empty) + ".background_android";
		string path = Application.persistentDataPath + "/" + fileName;
		string url = System.IO.File.Exists(path) ? "file://" + path : "jar:file://" + Application.dataPath + "!/assets/" + fileName;

		using (var query = new WWW(url)) {

			yield return query;

			if (string.IsNullOrEmpty(query.error)) {

				var bundle = query.assetBundle;
				TextAsset manifest = (TextAsset)bundle.mainAsset;

				if (manifest != null) {

					BackgroundData backgroundData = new BackgroundData();

					Dictionary<string, object> manifestData = JsonReader.Deserialize(manifest.text) as Dictionary<string, object>;

					bundleFiles = bundle.LoadAll();
					bundle.Unload(false);

					if (manifestData.ContainsKey("BackgroundTexture")) {
						backgroundData.bgImage = (Texture)bundleFiles.FirstOrDefault(s => s.name == (string)manifestData["BackgroundTexture"] && s is Texture);
					}

					if (manifestData.ContainsKey("AnimationAtlas")) {
						backgroundData.animationAtlas = (Texture2D)bundleFiles.FirstOrDefault(s => s.name == (string)manifestData["AnimationAtlas"] && s.GetType() == typeof(Texture2D));
					}

					// GamePlay walks animationObjects, so it is never left null.
					List<BackgroundAnimationObject> animationObjects = new List<BackgroundAnimationObject>();
					if (manifestData.ContainsKey("AnimationObjects")) {
						foreach (Dictionary<string, object> animData in (Dictionary<string, object>[])manifestData["AnimationObjects"]) {
							BackgroundAnimationObject animObject = new BackgroundAnimationObject();

							Dictionary<string, object> posData = animData["position"] as Dictionary<string, object>;
							animObject.position = new Vector3(Convert.ToSingle(posData["x"]), Convert.ToSingle(posData["y"]), Convert.ToSingle(posData["z"]));

							Dictionary<string, object> sizeData = animData["size"] as Dictionary<string, object>;
							animObject.size = new Vector2(Convert.ToSingle(sizeData["x"]), Convert.ToSingle(sizeData["y"]));

							animObject.framesPerSecond = Convert.ToInt32(animData["framesPerSecond"]);

							// Frames are sprites named in order; the type check keeps a texture of
							// the same name out.
							List<Sprite> frames = new List<Sprite>();
							foreach (object frameName in (IEnumerable)animData["frames"]) {
								frames.Add((Sprite)bundleFiles.FirstOrDefault(s => s.name == frameName.ToString() && s.GetType() == typeof(Sprite)));
							}
							animObject.frames = frames.ToArray();

							animationObjects.Add(animObject);
						}
					}
					backgroundData.animationObjects = animationObjects.ToArray();

					// Only the instance field is set here; the static LoadedBackground is filled
					// when the caller passes FinishedLoadingBackground as onFinished.
					loadedBackground = backgroundData;

					if (onFinished != null)
						onFinished(backgroundData);

				} else {
					bundle.Unload(false);
				}

			} else {
				if (onFinished != null)
					onFinished(query.error);
			}
			query.Dispose();
		}
	}
}
