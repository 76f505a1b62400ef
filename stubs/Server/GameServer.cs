// Stand-in for the game's servers (the media.example bucket and gameserver.example/fb.php): a loopback HTTP server over www/<host>/<path>.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace Server
{
    public static class GameServer
    {
        static HttpListener listener;

        /// <summary>Serves wwwRoot on 127.0.0.1 at a free port and returns the port.</summary>
        public static int Start(string wwwRoot)
        {
            Stop();
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var l = new HttpListener();
            l.Prefixes.Add($"http://127.0.0.1:{port}/");
            l.Start();
            listener = l;
            string root = Path.GetFullPath(wwwRoot) + Path.DirectorySeparatorChar;
            Task.Run(async () =>
            {
                while (l.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await l.GetContextAsync(); } catch { return; }
                    _ = Task.Run(() => Answer(context, root));
                }
            });
            return port;
        }

        public static void Stop()
        {
            listener?.Close();
            listener = null;
        }

        // The request path is /<host>/<path>, as the engine maps http(s)://HOST/PATH.
        static void Answer(HttpListenerContext context, string root)
        {
            string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/');
            byte[] body = null;
            if (path == "gameserver.example/fb.php")
            {
                string form = new StreamReader(context.Request.InputStream).ReadToEnd();
                // The game decodes the reply as base64 of a date text that DateTime.Parse reads.
                if (HttpUtility.ParseQueryString(form)["getServerDate"] == "true")
                    body = Encoding.UTF8.GetBytes(Convert.ToBase64String(Encoding.UTF8.GetBytes(DateTime.UtcNow.ToString("s"))));
            }
            else
            {
                string file = Path.GetFullPath(Path.Combine(root, path));
                if (file.StartsWith(root) && File.Exists(file)) body = File.ReadAllBytes(file);
            }
            context.Response.StatusCode = body == null ? 404 : 200;
            body ??= Encoding.UTF8.GetBytes("Not Found");
            context.Response.ContentLength64 = body.Length;
            try { context.Response.OutputStream.Write(body, 0, body.Length); } catch (HttpListenerException) { }
            context.Response.Close();
        }
    }
}
