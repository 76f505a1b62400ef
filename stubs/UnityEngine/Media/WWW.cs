// Stand-in for UnityEngine.WWW (headless): file://, jar:file://A!/B and http(s) through HttpClient to the local server stand-in.
using System;
using System.IO;
using System.Net.Http;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// The request completes inside the constructor (files are read, the loopback server answers), so isDone is true at once.
    /// http(s)://HOST/PATH?Q goes to {Player.ServerUrl}/HOST/PATH?Q; with Player.Offline or no ServerUrl it ends with an error.
    /// </summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseProxy = false });
        readonly string url;
        byte[] data = new byte[0];
        string failure;
        AssetBundle bundle;

        public WWW(string url) : this(url, (WWWForm)null) { }
        public WWW(string url, WWWForm form)
        {
            this.url = url;
            try
            {
                if (url.StartsWith("jar:file://"))
                {
                    string rest = url.Substring("jar:file://".Length);
                    int bang = rest.IndexOf('!');
                    ReadFile(bang < 0 ? rest : Path.Combine(rest.Substring(0, bang), rest.Substring(bang + 1).TrimStart('/')));
                }
                else if (url.StartsWith("file://")) ReadFile(url.Substring("file://".Length));
                else if (url.StartsWith("http://") || url.StartsWith("https://")) Request(form);
                else failure = "Invalid URL: " + url;
            }
            catch (Exception e) { failure = e.Message; }
        }

        void ReadFile(string path)
        {
            path = Uri.UnescapeDataString(path);
            if (File.Exists(path)) data = File.ReadAllBytes(path);
            else failure = "Couldn't open file " + path;
        }

        void Request(WWWForm form)
        {
            if (Player.Offline || Player.ServerUrl == null) { failure = "Could not resolve host: no internet connection"; return; }
            string target = Player.ServerUrl.TrimEnd('/') + "/" + url.Substring(url.IndexOf("//") + 2);
            HttpResponseMessage response = form == null
                ? client.GetAsync(target).GetAwaiter().GetResult()
                : client.PostAsync(target, form.Content()).GetAwaiter().GetResult();
            using (response)
            {
                data = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                if (!response.IsSuccessStatusCode) failure = (int)response.StatusCode + " " + response.ReasonPhrase;
            }
        }

        public bool isDone { get { return true; } }
        public float progress { get { return 1f; } }
        public override bool keepWaiting { get { return !isDone; } }
        public string error { get { return failure; } }
        public byte[] bytes { get { return data; } }
        public string text { get { return Decode(data); } }

        /// <summary>The response read as a bundle (see AssetBundle); null with an error, or when the bytes are not a bundle.</summary>
        public AssetBundle assetBundle
        {
            get
            {
                if (bundle == null && failure == null)
                {
                    bundle = AssetBundle.FromBytes(Path.GetFileName(url.Split('?')[0]), data);
                    if (bundle == null) Debug.LogError("The asset bundle '" + url + "' can't be loaded because it is not a valid bundle.");
                }
                return bundle;
            }
        }

        public void Dispose() { data = new byte[0]; bundle = null; }

        // UTF-8 text, without a leading byte order mark.
        internal static string Decode(byte[] b)
        {
            int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
            return Encoding.UTF8.GetString(b, skip, b.Length - skip);
        }
    }
}
