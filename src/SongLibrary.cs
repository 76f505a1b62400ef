/*
 * Loads a catalogue of songs from JSON and answers lookups about each song by its ID.
 * UpdateSongLibrary fetches the remote library but only stages its version, end-of-file flag, raw
 * bytes and a path in Game.LoadedScriptsDictionary. LoadSongLibrary reads the saved copy, or the
 * copy packaged with the app when no saved one exists, fills the shared song list and then raises
 * LoadLibraryFinished. Init must run before any lookup, because every lookup reads
 * _songList.Songs. Lookups scan the list in order and return the first match, or null (0 for song
 * time) when nothing matches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using JsonFx.Json;
using UnityEngine;

public class SongLibrary : MonoBehaviour
{
	#region Fields (5)

	/// <summary>
	/// Created on first access through Instance.
	/// </summary>
	private static SongLibrary instance;
    /// <summary>
    /// Static handle that Init points at the same SongList object as _songList, so a later
    /// replacement of Songs shows through both.
    /// </summary>
    public static SongList songList;
    [SerializeField]
    private SongList _songList = null;

	/// <summary>
	/// Keeps "N/A" when the loaded JSON has no Credits key; creditsAlt does the same for
	/// AltCredits.
	/// </summary>
	public string credits = "N/A";
	public string creditsAlt = "N/A";

	#endregion Fields

	#region Events (2)

	/// <summary>
	/// Called once load completely finished.
	/// </summary>
	public static event Action LoadLibraryFinished;

	/// <summary>
	/// Called once load fails.
	/// </summary>
	public static event Action<string> LoadLibraryFailed;

	#endregion Events

	#region Properties (2)

	/// <summary>
	/// On first access this creates a new GameObject named SongLibrary and adds this component to
	/// it; that new instance has no song list until Init is called.
	/// </summary>
	public static SongLibrary Instance
	{
		get
		{
			if(instance == null)
			{
				GameObject obj = new GameObject("SongLibrary");
				instance = obj.AddComponent<SongLibrary>();
				return instance;
			}
			else
			{
				return instance;
			}
		}
	}

	/// <summary>
	/// Remote library address, made by appending the file name to Game.MAIN_BUCKET_URL.
	/// </summary>
	public static string LIBRARY_PATH
	{
		get { return Game.MAIN_BUCKET_URL+"SongLibrary3.json"; }
	}
	#endregion Properties

	#region Methods (14)

	/// <summary>
	/// Calling this again discards any loaded songs, because it replaces the list with a new empty
	/// one.
	/// </summary>
	public void Init()
	{
        _songList = new SongList();
        _songList.Songs = new List<Song>();
        songList = _songList;
	}

	public IEnumerator UpdateSongLibrary()
	{		
		// The two conditions reduce to one test: the download runs whenever the network is
		// reachable and InternetVerifier reports a verified connection, whether or not a saved
		// copy exists.
		bool needsToBeDownloaded = (Application.internetReachability != NetworkReachability.NotReachable) && (InternetVerifier.Instance.isNetVerified()) && (!File.Exists(Application.persistentDataPath + "/SongLibrary3.json")) ? true : false;
		if (needsToBeDownloaded || (Application.internetReachability != NetworkReachability.NotReachable) && (InternetVerifier.Instance.isNetVerified()))
		{
			WWW query = new WWW(LIBRARY_PATH);

			// Polls once per frame against Unity's real-time clock. After 3 seconds the request is
			// abandoned, and because failed skips the staging block, no LoadedScriptsDictionary
			// keys are written for that attempt.
			float startTime = Time.realtimeSinceStartup;
			float timeOut = 3; // in seconds
			bool failed = false;

			while (!query.isDone)                                                                                                                                                                                      
			{
				if (Time.realtimeSinceStartup - startTime > timeOut)
				{
					failed = true;
					break;
				}

				yield return null;
			}

			if (!failed)
			{
				// Version defaults to -1 and EndOfFile to false when they are missing. The JSON is
				// parsed here only for those two values, and the downloaded bytes are staged
				// unchanged alongside the path from Game.GetDataPath.
				if (string.IsNullOrEmpty(query.error))
				{
					int version = -1;
					bool eof = false;
					Dictionary<string, object> data = JsonReader.Deserialize<Dictionary<string, object>>(query.text);
					if (data.ContainsKey("Version"))
					{
						version = Convert.ToInt32(data["Version"]);
					}
					if (data.ContainsKey("EndOfFile"))
					{
						eof = (bool)data["EndOfFile"];
					}
					byte[] bytes = query.bytes;

					String path = Game.GetDataPath("SongLibrary3.json", false, true);

					Game.LoadedScriptsDictionary.Add("SongLibrary-version", version);
					Game.LoadedScriptsDictionary.Add("SongLibrary-endOfFile", eof);
					Game.LoadedScriptsDictionary.Add("SongLibrary-bytes", bytes);
					Game.LoadedScriptsDictionary.Add("SongLibrary-path", path);
				}
				else
				{
					// On a request error the same four keys are staged with placeholder values
					// (null bytes, false, empty path, version -1), so all four are present after a
					// completed request, whether it succeeded or failed.
					Debug.LogError("DOWNLOAD ERROR: " + query.error);
					Game.LoadedScriptsDictionary.Add("SongLibrary-bytes", null);
					Game.LoadedScriptsDictionary.Add("SongLibrary-endOfFile", false);
					Game.LoadedScriptsDictionary.Add("SongLibrary-path", string.Empty);
					Game.LoadedScriptsDictionary.Add("SongLibrary-version", -1);
					query.Dispose();
					yield break;
				}
			}
			query.Dispose();
		}
	}

	public IEnumerator LoadSongLibrary()
	{
		// A saved copy in persistentDataPath takes priority; otherwise the library is read through
		// a jar:file URL from the assets folder packaged inside the Android APK.
		string LibraryLoadPath = File.Exists(Application.persistentDataPath + "/SongLibrary3.json") ? "file://" + Application.persistentDataPath + "/SongLibrary3.json" : "jar:file://" + Application.dataPath + "!/assets/SongLibrary3.json";
		WWW query = new WWW(LibraryLoadPath);

		// Yielding the WWW suspends the coroutine until the read completes; unlike the download,
		// no timeout is applied here.
		yield return query;
		if(query.error == null)
		{
            string json = query.text;
            Dictionary<string, object> libDict = JsonReader.Deserialize<Dictionary<string, object>>(json);

			if(libDict.ContainsKey("Credits"))
			{
				credits = (string)libDict["Credits"];
			}
			else
			{
				Debug.LogWarning("Could not found credits.");
			}
			if(libDict.ContainsKey("AltCredits"))
			{
				creditsAlt = (string)libDict["AltCredits"];
			}
			else
			{
				Debug.LogWarning("Could not found alt credits.");
			}

            // Without a SongList key, neither event is raised and the existing Songs stay in
            // place; LoadLibraryFailed fires only when the file read itself reports an error.
            if(libDict.ContainsKey("SongList"))
            {
                Dictionary<string,object>[] songList = libDict["SongList"] as Dictionary<string,object>[];

                List<Song> loadedSongList = new List<Song>();

                foreach(Dictionary<string, object> song in songList)
                {
                    // Each field starts empty, so a missing key leaves an empty string in the Song
                    // rather than null, and 0 for songTime_Droid.
                    string id = string.Empty;
                    string purchaseID = string.Empty;
					string songName = string.Empty;
					string artistID = string.Empty;
					string artistDisplayName = string.Empty;
					string audioFilename = string.Empty;
					string audioFilename_Explicit = string.Empty;
                    string musicStoreLink = string.Empty;
					string songStoreName = string.Empty;
					string artistStoreName = string.Empty;
                    
                    string bucketName = string.Empty;

					string artistStoreName_Droid = string.Empty;
					string songStoreName_Droid = string.Empty;
					float songTime_Droid = 0;

					if (song.ContainsKey("id"))
					{
						id = (string)song["id"];
					}
                    if(song.ContainsKey("purchaseID"))
                    {
                        purchaseID = (string)song["purchaseID"];
                    }
                    // Entries without bucketName get a fixed default bucket, so GetBucketURL
                    // reaches its empty-name fallback only when the JSON gives an empty string
                    // explicitly.
                    if(song.ContainsKey("bucketName"))
                    {
                        bucketName = (string)song["bucketName"];
                    }
                    else
                    {
                        bucketName = "app-media.example/Bundles2";
                    }
					if(song.ContainsKey("songName"))
					{
						songName = (string)song["songName"];
					}
					if(song.ContainsKey("artistID"))
					{
						artistID = (string)song["artistID"];
					}
					if(song.ContainsKey("artistDisplayName"))
					{
						artistDisplayName = (string)song["artistDisplayName"];
					}
					if(song.ContainsKey("audioFilename"))
					{
						audioFilename = (string)song["audioFilename"];
					}
					// This must come after the audioFilename read: an entry with no explicit
					// variant reuses the normal filename, so GetFilename in explicit mode still
					// returns a file.
					if(song.ContainsKey("audioFilename_Explicit"))
					{
						audioFilename_Explicit = (string)song["audioFilename_Explicit"];
					}
					else
					{
						audioFilename_Explicit = audioFilename;
					}
					if (song.ContainsKey("artistStoreName_Droid"))
					{
						artistStoreName_Droid = (string)song["artistStoreName_Droid"];
					}
					if(song.ContainsKey("songStoreName_Droid"))
					{
						songStoreName_Droid = (string)song["songStoreName_Droid"];
					}
					if(song.ContainsKey("songTime_Droid"))
					{
						songTime_Droid = Convert.ToSingle(song["songTime_Droid"]);
					}
					// The store link is taken from the Android-specific key
					// musicStoreLink_Android; no platform-neutral key is read.
					if(song.ContainsKey("musicStoreLink_Android"))
					{
						musicStoreLink = (string)song["musicStoreLink_Android"];
					}
					if(song.ContainsKey("songStoreName"))
					{
						songStoreName = (string)song["songStoreName"];
					}
					if(song.ContainsKey("artistStoreName"))
					{
						artistStoreName = (string)song["artistStoreName"];
					}
					loadedSongList.Add(new Song(id, purchaseID, bucketName, songName, artistID, artistDisplayName, audioFilename, audioFilename_Explicit, musicStoreLink, songStoreName, artistStoreName, songStoreName_Droid, artistStoreName_Droid, songTime_Droid));
                }
                // The whole list is swapped in one assignment, so lookups see either the old
                // catalogue or the new one, and the event fires only after the swap.
                _songList.Songs = loadedSongList;
				if (LoadLibraryFinished != null)
				{
                    LoadLibraryFinished();
				}
			}
		}
		else
		{
			if(LoadLibraryFailed != null)
			{
				LoadLibraryFailed("Could not locate song list file.");
			}
		}
		query.Dispose();
	}


	/// <summary>
	/// Matches IDs exactly, case-sensitive. A song with bucketName "b1" yields the fixed storage
	/// host prefix followed by "b1/". A matched song with an empty bucketName logs an error and,
	/// like an unknown ID, falls back to Game.MAIN_BUCKET_URL.
	/// </summary>
	public string GetBucketURL(string songID)
	{
		for(int a = 0; a < _songList.Songs.Count; a++)
		{
			if(_songList.Songs[a].id == songID)
			{
				if(!string.IsNullOrEmpty(_songList.Songs[a].bucketName))
				{
					return "https://s3.amazonaws.com/"+_songList.Songs[a].bucketName+"/";
				}
				else
				{
					Debug.LogError("AUDIO FILE BUCKET NAME NOT SPECIFIED IN SONGLIBRARY, FALLING BACK TO DEFAULT URL.");
					break;
				}
			}
		}
		return Game.MAIN_BUCKET_URL;
	}

	/// <summary>
	/// Game.EXPLICIT_MODE selects audioFilename_Explicit, which equals audioFilename when the JSON
	/// gave no explicit variant; an unknown ID returns null.
	/// </summary>
	public string GetFilename(string songID)
	{
		for(int a = 0; a < _songList.Songs.Count; a++)
		{
			if(_songList.Songs[a].id == songID)
			{
                if (Game.EXPLICIT_MODE)
                {
                    return _songList.Songs[a].audioFilename_Explicit;
                }
                else
                {
                    return _songList.Songs[a].audioFilename;
                }
			}
		}
		return null;
	}

    /// <summary>
    /// Returns the Android store link read in LoadSongLibrary, matching the ID exactly.
    /// </summary>
    public string GetMusicStoreLink(string songID)
    {
        for (int a = 0; a < _songList.Songs.Count; a++)
        {
            if (_songList.Songs[a].id == songID)
            {
                return _songList.Songs[a].musicStoreLink;
            }
        }
        return null;
    }

    /// <summary>
    /// Unlike the exact-match lookups, this compares upper-cased IDs, so "ab12" finds a song stored
    /// as "AB12". It also logs and returns null when no songs are loaded.
    /// </summary>
    public string GetSongName(string songID)
    {
        if (_songList.Songs == null || _songList.Songs.Count < 1)
        {
            Debug.LogError("Called GetSongName before any songs were loaded... tsk tsk..");
            return null;
        }
        for (int a = 0; a < _songList.Songs.Count; a++)
        {
            if (_songList.Songs[a].id.ToUpper() == songID.ToUpper())
            {
                return _songList.Songs[a].songName;
            }
        }
        Debug.Log("Could not find a song with that songid " + songID);
        return null;
    }

	/// <summary>
	/// Uses the same case-insensitive match and empty-list check as GetSongName, but returns
	/// songStoreName.
	/// </summary>
	public string GetSongStoreName(string songID)
	{
        if (_songList.Songs == null || _songList.Songs.Count < 1)
        {
            Debug.LogError("Called GetSongName before any songs were loaded... tsk tsk..");
            return null;
        }
		for(int a = 0; a < _songList.Songs.Count; a++)
		{
            if (_songList.Songs[a].id.ToUpper() == songID.ToUpper())
            {
                return _songList.Songs[a].songStoreName;
            }
		}
        Debug.Log("Could not find a song with that songid " + songID);
        return null;
	}

    /// <summary>
    /// Matches the ID exactly, with no empty-list check, and returns null for an unknown ID.
    /// </summary>
    public string GetArtistName(string songID)
    {
        for (int a = 0; a < _songList.Songs.Count; a++)
        {
            if (_songList.Songs[a].id == songID)
            {
                return _songList.Songs[a].artistDisplayName;
            }
        }
        return null;
    }
	
	public string GetArtistStoreName_Droid(string songID)
	{
		for(int a = 0; a < _songList.Songs.Count; a++)
		{
			if(_songList.Songs[a].id == songID)
			{
				return _songList.Songs[a].artistStoreName_Droid;
			}
		}
		return null;
	}

	public string GetSongStoreName_Droid(string songID)
	{
        if (_songList.Songs == null || _songList.Songs.Count < 1)
        {
            Debug.LogError("Called GetSongStoreName_Droid before any songs were loaded... tsk tsk..");
            return null;
        }
		for(int a = 0; a < _songList.Songs.Count; a++)
		{
            if (_songList.Songs[a].id.ToUpper() == songID.ToUpper())
            {
                return _songList.Songs[a].songStoreName_Droid;
            }
		}
        Debug.Log("Could not find a song with that songid " + songID);
        return null;
	}

	/// <summary>
	/// Returns 0 both when no songs are loaded and when the ID is unknown. A song whose JSON lacked
	/// songTime_Droid also holds 0, so a result of 0 does not tell these cases apart.
	/// </summary>
	public float GetSongTime_Droid(string songID)
	{
        if (_songList.Songs == null || _songList.Songs.Count < 1)
        {
            Debug.LogError("Called GetSongTime_Droid before any songs were loaded... tsk tsk..");
            return 0;
        }
		for(int a = 0; a < _songList.Songs.Count; a++)
		{
            if (_songList.Songs[a].id.ToUpper() == songID.ToUpper())
            {
                return _songList.Songs[a].songTime_Droid;
            }
		}
        Debug.Log("Could not find a song with that songid " + songID);
		return 0;
	}

	/// <summary>
	/// Matches the ID exactly; a matched song whose JSON lacked artistStoreName gives an empty
	/// string rather than null.
	/// </summary>
	public string GetArtistStoreName(string songID)
	{
		for(int a = 0; a < _songList.Songs.Count; a++)
		{
			if(_songList.Songs[a].id == songID)
			{
				return _songList.Songs[a].artistStoreName;
			}
		}
		return null;
	}

	/// <summary>
	/// Joins the two names as "Title by Artist": for example, songName "Glow" and artist "Nova"
	/// give "Glow by Nova". Returns null for an unknown ID.
	/// </summary>
	public string GetSongAndArtistName(string songID)
	{
		for(int a = 0; a < _songList.Songs.Count; a++)
		{
			if (_songList.Songs[a].id == songID)
			{
				return _songList.Songs[a].songName + " by " + _songList.Songs[a].artistDisplayName;
			}
		}
		return null;
	}
	#endregion Methods
}
