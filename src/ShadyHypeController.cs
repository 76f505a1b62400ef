/*
 * Loads voice-over audio clips from an asset bundle file in the app's persistent data folder and
 * plays a random clip whose name starts with a given prefix. A lazily found instance runs both
 * coroutines, and Start begins loading when Game.OwnVoiceOver is set. Playback uses whatever
 * loadedClips holds at that moment and logs an error if it is null or empty.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class ShadyHypeController : MonoBehaviour {
	
	[SerializeField] private AudioClip[] loadedClips;
	
	private static ShadyHypeController _instance;
	public static ShadyHypeController Instance {
		get {
			// Finds and caches the first ShadyHypeController in the scene; it stays null if none
			// exists.
			if(_instance == null)
				_instance = GameObject.FindObjectOfType<ShadyHypeController>();
			return _instance;
		}
	}
	
	private string ext = ".voice_android";
	
	void Start () {
		if(Game.OwnVoiceOver)
			LoadClips();
		else
			Debug.LogError("ShadyHype voice bundle not found.");
	}
	
	public static void LoadClips() {
		Debug.Log("<color=Cyan>Loading Shady Hype Audio</color>");
		Instance.StartCoroutine(Instance.DoLoadClips());
	}
	
	public IEnumerator DoLoadClips() {
		Debug.Log ("LOADING CLIPS NOW...");
		string url =  "file://" + Application.persistentDataPath + "/VoiceOver_ShadyHype" + ext;
		
		using(WWW query = new WWW(url)) {
			yield return query;
			
			if(string.IsNullOrEmpty(query.error)) {
				AssetBundle bundle = query.assetBundle;
				
				Debug.Log(bundle.name);
				
				Object[] objs = bundle.LoadAll();
				// Passing false frees the bundle but keeps the objects already loaded from it
				// usable.
				bundle.Unload(false);
				
				List<AudioClip> clips = new List<AudioClip>();
				foreach(var obj in objs) {
					// This exact type check keeps only AudioClip objects and drops everything else
					// in the bundle.
					if(obj.GetType() == typeof(AudioClip)) {
						clips.Add (obj as AudioClip);
					}
				}
				
				loadedClips = clips.ToArray();
				
				Debug.Log ("CLIPS LOADED>...."	+ objs);
			} else {
				Debug.LogError (query.error);
			}
			
			query.Dispose();
		}
		
	}
	
	public void PlaySound(string prefixToPlay, float delay = 0f) {
		StartCoroutine(DoPlaySound(prefixToPlay, delay));
	}
	
	private IEnumerator DoPlaySound(string prefixToPlay, float delay) {
		if(Game.HasVoiceOver && loadedClips != null && loadedClips.Length > 0) {
			// Matching ignores case, so the prefix "win" matches a clip named "WIN_02".
			var clips = loadedClips.Where (s => s.name.ToUpper().StartsWith(prefixToPlay.ToUpper())).ToArray();
			if(clips != null && clips.Length > 0) {
				// The delay is waited out only when a matching clip exists.
				yield return new WaitForSeconds(delay);
				
				NGUITools.PlaySound(clips[Random.Range (0, clips.Length)]);
			}
		} else {
			Debug.LogError("No clips are loaded for Shady Hype.");
		}
	}
}
