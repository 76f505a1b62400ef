/*
 * Downloads a file from a server into Application.persistentDataPath and reports success or
 * failure through a callback. Progress is exposed in the static downloadProgress and isDownloading
 * fields, so other code can poll it. Instance returns the DownloadManager found in the scene, or
 * creates a GameObject with one if there is none, so that DownloadFile can run as a coroutine on
 * it.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using System;

public class DownloadManager : MonoBehaviour
{
    public static float downloadProgress;
    public static bool isDownloading;

    static DownloadManager instance = null;
    public static DownloadManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType(typeof(DownloadManager)) as DownloadManager;
                if (instance == null)
                {
                    GameObject go = new GameObject("DownloadManager");
                    instance = go.AddComponent<DownloadManager>();
                }
            }
            return instance;
        }
    }

    public IEnumerator DownloadFile(string serverURL, string filename, Action<bool> callBack)
    {
        downloadProgress = 0f;
        // Both checks must pass. Otherwise no request is made and the callback gets false straight
        // away.
        if (Application.internetReachability != NetworkReachability.NotReachable && InternetVerifier.Instance.isNetVerified())
        {
            using (WWW query = new WWW(serverURL + filename))
            {
                isDownloading = true;
                while (!query.isDone)
                {
                    // Updated once per frame with the request's progress, from 0 to 1.
                    downloadProgress = query.progress;
                    yield return new WaitForEndOfFrame();
                }

                isDownloading = false;
                if (query.error != null)
                {
                    Debug.LogError("DownloadError: " + query.error + " for URL: " + serverURL + filename);
                    if (callBack != null) callBack(false);
                }
                else
                {
                    byte[] data = query.bytes;
                    // The file is saved under the same filename, replacing any earlier copy. The
                    // callback gets true only after the write has completed.
                    string localStorage = System.IO.Path.Combine(Application.persistentDataPath, filename);
                    File.WriteAllBytes(localStorage, data);
                    if (callBack != null) callBack(true);
                }
            }
        }
        else
        {
            downloadProgress = 0f;
            isDownloading = false;
            if (callBack != null) callBack(false);
        }
    }
}
