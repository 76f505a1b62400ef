// Stand-in for the InternetVerifier plug-in: the connection counts as verified once the game's server stand-in (Player.ServerUrl) answered a check request.
using System;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

public class InternetVerifier
{
    public static InternetVerifier Instance { get; } = new InternetVerifier();

    string verifiedUrl;  // the server that answered

    public bool isNetVerified()
    {
        string server = Player.ServerUrl;
        if (Player.Offline || string.IsNullOrEmpty(server)) return false;
        if (verifiedUrl == server) return true;
        try
        {
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(2) };
            using var answer = http.GetAsync(server + "/").GetAwaiter().GetResult();
            verifiedUrl = server;
            Debug.Log("InternetVerifier: verified (" + (int)answer.StatusCode + " from the server)");
            return true;
        }
        catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
        {
            Debug.Log("InternetVerifier: no answer from the server: " + e.Message);
            return false;
        }
    }
}
