using UnityEngine;
using System;
using System.Collections;

public class BundleManager : MonoBehaviour 
{
	private static BundleManager instance = null;
	
	public static BundleManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = FindObjectOfType(typeof(BundleManager)) as BundleManager;
			
	            if (instance == null)
				{
					GameObject temp = new GameObject("BundleManager");
					instance = temp.AddComponent<BundleManager>();
				}
			}
			return instance;
		}
	}
	
	public bool BundleOK(string bundleName, string extension)
	{
        string path = string.Empty;

        if (!extension.Contains(".character_android") && Game.Levels[Game.SelectedLevel].SongID == Game.Levels[0].SongID)
        {
            path = Game.GetDataPath(bundleName + extension, true, !extension.Contains(".character_android"));
        }
        else
        {
            path = Game.GetDataPath(bundleName + extension, true, !extension.Contains(".character_android"));
        }

        // The existence check looks for the android variant of any path containing "ios".
        if (path.Contains("ios")) path = path.Replace("ios", "android");

        bool bundleOK = System.IO.File.Exists(path);
        
        // && binds tighter than ||. The result is therefore true when the file exists, or when the
        // bundle is neither a character nor a floor bundle and the selected level uses level 0's
        // song; such bundles pass even when File.Exists fails.
        return bundleOK || !extension.Contains(".character") && !extension.Contains(".floor") && Game.Levels[Game.SelectedLevel].SongID == Game.Levels[0].SongID; 
	}
	
	/// <summary>
	/// Must be run with StartCoroutine. The callback gets the objects before Unload(false), so they
	/// stay usable after the bundle's data is released. On any load error, nothing is passed to the
	/// callback and only a log is written.
	/// </summary>
	public IEnumerator GetBundleFiles(string bundleName, string extension, Action<UnityEngine.Object[]> callback)
	{
	    if (BundleOK(bundleName, extension))
		{
			var path = Game.GetDataPath(bundleName + extension, true, !extension.Contains(".character_android"));
            bool isLocal = (Game.Levels[Game.SelectedLevel].SongID == Game.Levels[0].SongID && !extension.Contains(".character_android"));
            string fullPath = string.Empty;

            if(isLocal)
            {
                fullPath = "jar:file://" + path;
            }
            else
            {
                fullPath = "file:///" + path;
            }

            Debug.Log("isLocal " + isLocal + " fullPath " + fullPath);

            using (var query = new WWW(fullPath)) 
            {
			    yield return query;

                if (query.error != null) 
                {
                    Debug.LogError("BundleLoadError: " + query.error);
                } 
                else
                {
                    var bundle = query.assetBundle;
			    
                    if (bundle != null) 
                    {                   
                        if (callback != null)
                        {
                            var objs = bundle.LoadAll();
                            callback(objs);
                            bundle.Unload(false);
                            bundle = null;
                            Resources.UnloadUnusedAssets();
                            GC.Collect();
                        }
                        else 
                        {
                           Debug.LogError("Loaded asset bundle files to Object Array but no callback method was suppied to send them to.");
                        }
                    }
                    else 
                    {
                        Debug.LogError("BundleLoadError: Failed to retrieve asset bundle after successful query.");
                    }
                }
			    
                query.Dispose();			
            }
		}
		else
		{
			Debug.LogError("##### BUNDLE ERROR: Tried to load bundle files for a bundle that has not been downloaded yet. #####");
		}
	}
}
