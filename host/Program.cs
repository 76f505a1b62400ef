// The Unity player's part (headless): loads the scene, runs frames and reads commands from standard input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Main fills these fields from the command line and Start reads each of them once, so changing
/// them after Start has no effect.
/// </summary>
public class HostOptions
{
    /// <summary>Application.persistentDataPath (PlayerPrefs, downloads).</summary>
    public string DataDir = "rundata";
    /// <summary>No server: every http(s) request fails, internetReachability is NotReachable.</summary>
    public bool Offline;
    /// <summary>The folder NativeToolbox lists as the device's music library.</summary>
    public string MediaDir;
    /// <summary>Delete DataDir before starting.</summary>
    public bool Fresh;
}

public static class Host
{
    /// <summary>
    /// A one-element array, so the same text serves both Main's usage error and the log line
    /// Execute writes for a command it cannot run.
    /// </summary>
    static readonly string[] Usage = { "commands: wait <seconds> | send <object> <method> [argument] | touch <x> <y> [<x2> <y2>] | shake | slide <object> <value> | key <name> | push <payload> | pause | resume | screen | quit" };

    public static int Main(string[] args)
    {
        var options = new HostOptions();
        // A flag that takes a value consumes the next argument through ++i. A value flag at the
        // end of args, or any unknown word, falls to default and exits with code 2 before the
        // player starts.
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--data" when i + 1 < args.Length: options.DataDir = args[++i]; break;
                case "--media" when i + 1 < args.Length: options.MediaDir = args[++i]; break;
                case "--offline": options.Offline = true; break;
                case "--fresh": options.Fresh = true; break;
                default:
                    Console.Error.WriteLine("usage: Host [--data DIR] [--offline] [--media DIR] [--fresh] < commands");
                    Console.Error.WriteLine(Usage[0]);
                    return 2;
            }
        }
        return Run(Console.In, options);
    }

    /// <summary>Starts the player with the options and runs the commands until quit or the end of input.</summary>
    public static int Run(TextReader commands, HostOptions options)
    {
        Start(options);
        try
        {
            string line;
            // HasQuit is checked before each read, so a quit command stops reading at once. If
            // input ends first, the loop falls through to the explicit Quit.
            while (!Player.HasQuit && (line = commands.ReadLine()) != null)
                Execute(line);
            Player.Quit();
        }
        finally
        {
            // Stop runs even when a command throws, so the server is stopped and the log is
            // flushed.
            Stop();
        }
        return 0;
    }

    /// <summary>
    /// Start fills this from Scene.json and PrintScreen reads it, so the screen command depends on
    /// Start having run.
    /// </summary>
    static List<string> screens;

    /// <summary>Sets the player up as the options say, starts the server stand-in and loads the scene.</summary>
    public static void Start(HostOptions options)
    {
        string data = Path.GetFullPath(options.DataDir);
        // --fresh deletes the whole data folder recursively before the player is reset.
        if (options.Fresh && Directory.Exists(data)) Directory.Delete(data, true);
        Player.Reset();
        Player.PersistentDataPath = data;
        Player.DataPath = Path.Combine(AppContext.BaseDirectory, "Data");
        Player.Offline = options.Offline;
        NativeToolbox.MediaKit.MediaFolder = options.MediaDir == null ? null : Path.GetFullPath(options.MediaDir);
        Player.ServerUrl = null;
        // ServerUrl stays null when offline, which is how Stop decides whether there is a server
        // to stop. The value GameServer.Start returns is appended after the colon as the port.
        if (!options.Offline) Player.ServerUrl = "http://127.0.0.1:" + Server.GameServer.Start(Path.Combine(AppContext.BaseDirectory, "www"));
        string scenePath = Path.Combine(AppContext.BaseDirectory, "Scene.json");
        Player.LoadScene(scenePath);
        screens = ScreenPaths(scenePath);
    }

    public static void Stop()
    {
        if (Player.ServerUrl != null) Server.GameServer.Stop();
        Player.Log.Flush();
    }

    /// <summary>Runs one command line.</summary>
    public static void Execute(string line)
    {
        line = line.Trim();
        // Blank lines and lines starting with # are skipped, so command files can hold comments.
        if (line.Length == 0 || line.StartsWith("#")) return;
        // A null separator splits on any whitespace and drops empty entries, so "wait   2" still
        // gives two words.
        string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        float x, y;
        // The when guards send a wrong word count or an unparsable number to default, which logs
        // the line instead of throwing.
        switch (words[0])
        {
            case "wait" when words.Length == 2 && Number(words[1], out x):
                Player.RunFor(x);
                break;
            case "send" when words.Length >= 3:
                // Because line is trimmed and its first word is "send", Substring(4) drops exactly
                // that word and keeps the raw rest, quotes included.
                Send(line.Substring(4).Trim());
                break;
            case "touch" when words.Length == 3 || words.Length == 5:
                var fingers = new List<Vector2>();
                // The loop stops at the first pair that fails to parse. For example, "touch 10
                // abc" yields no fingers, 0*2+1 is not 3, and the command goes to default.
                for (int i = 1; i + 1 < words.Length && Number(words[i], out x) && Number(words[i + 1], out y); i += 2) fingers.Add(new Vector2(x, y));
                if (fingers.Count * 2 + 1 != words.Length) goto default;
                Input.Tap(fingers.ToArray());
                Player.Frame();
                Player.Frame();
                break;
            case "shake":
                Input.Shake(15);
                // Runs as many frame times as the count passed to Shake.
                Player.RunFor(15 * Player.FrameTime);
                break;
            case "slide" when words.Length >= 3 && Number(words[words.Length - 1], out x):
                // The last word is the value and the words between form the object name, joined
                // with single spaces. So "slide Volume Bar 0.5" gives the name "Volume Bar" and
                // the value 0.5.
                Slide(string.Join(" ", words.Skip(1).Take(words.Length - 2)), x);
                break;
            case "push" when words.Length >= 2:
                // The payload is everything after "push", passed as one string to the message
                // handler.
                SingletonBase<Pushwoosh>.Instance.gameObject.SendMessage("onPushNotificationsReceived", line.Substring(4).Trim());
                Player.Frame();
                break;
            // Matching ignores case, so "key escape" finds Escape.
            case "key" when words.Length == 2 && Enum.TryParse(words[1], true, out KeyCode key):
                Input.PressKey(key);
                Player.Frame();
                break;
            case "pause":
            case "resume":
                Player.Pause(words[0] == "pause");
                Player.Frame();
                break;
            case "screen":
                PrintScreen();
                break;
            case "quit":
                Player.Quit();
                break;
            default:
                Player.Log.WriteLine("host: cannot do '" + line + "'. " + Usage[0]);
                break;
        }
    }

    static bool Number(string text, out float value)
    {
        // Invariant culture makes "0.5" parse the same whatever the machine's locale.
        return float.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value);
    }

    /// <summary>What dragging the thumb of the named active slider to value (0..1) does in NGUI: the value changes and onChange is raised.</summary>
    static void Slide(string name, float value)
    {
        GameObject target = GameObject.Find(name);
        UIProgressBar slider = target == null ? null : target.GetComponent<UIProgressBar>();
        if (slider == null) { Player.Log.WriteLine("host: no active slider '" + name + "'"); return; }
        slider.value = value;
        // Logs the value read back from the slider, not the one requested, so anything the setter
        // changes shows up in the log.
        Player.Log.WriteLine("host: slider " + name + " at " + slider.value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        Player.Frame();
    }

    /// <summary>"send Game ChangeSceneByName Title": the longest leading words naming an active object (or a "quoted name"), the method, the argument.</summary>
    static void Send(string rest)
    {
        string name = null, tail = null;
        // For a quoted name such as "Main Menu" Open, name becomes Main Menu and tail becomes
        // Open. The +2 in the next line skips both quote marks.
        if (rest.StartsWith("\"") && rest.IndexOf('"', 1) > 0)
        {
            name = rest.Substring(1, rest.IndexOf('"', 1) - 1);
            tail = rest.Substring(name.Length + 2).Trim();
        }
        else
        {
            string[] words = rest.Split(' ');
            // Prefixes are tried longest first and at least one word is left for the method. For
            // "Game ChangeSceneByName Title" the loop tries "Game ChangeSceneByName", then "Game".
            for (int k = words.Length - 1; k >= 1 && name == null; k--)
            {
                string candidate = string.Join(" ", words.Take(k));
                if (GameObject.Find(candidate) != null) { name = candidate; tail = string.Join(" ", words.Skip(k)); }
            }
        }
        GameObject target = name == null ? null : GameObject.Find(name);
        // An empty tail happens when a quoted name has nothing after it.
        if (target == null || tail.Length == 0) { Player.Log.WriteLine("host: no active object or no method in 'send " + rest + "'"); return; }
        int space = tail.IndexOf(' ');
        if (space < 0) { target.SendMessage(tail); return; }
        string method = tail.Substring(0, space), argument = tail.Substring(space + 1).Trim();
        // A button's integer argument: a number reaches a method of that name taking an int.
        bool takesInt = int.TryParse(argument, out int number) && target.GetComponents<MonoBehaviour>().Any(c => c.GetType()
            .GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)
            .Any(m => m.Name == method && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType == typeof(int)));
        // When no matching int method exists, or the text is not an integer, the argument is sent
        // as a string.
        if (takesInt) target.SendMessage(method, number); else target.SendMessage(method, argument);
    }

    /// <summary>The screens: the scene paths listed in the SceneController's values of Scene.json.</summary>
    static List<string> ScreenPaths(string scenePath)
    {
        var paths = new List<string>();
        // Every JSON object at any depth whose type is SceneController counts. All string leaves
        // under its values that start with "/" are collected in document order, duplicates
        // included.
        foreach (JObject c in JObject.Parse(File.ReadAllText(scenePath)).Descendants().OfType<JObject>())
            if ((string)c["type"] == "SceneController" && c["values"] is JContainer values)
                paths.AddRange(values.Descendants().OfType<JValue>().Select(v => v.Value as string).Where(s => s != null && s.StartsWith("/")));
        return paths;
    }

    static void PrintScreen()
    {
        // Find resolves only active objects, so the screens printed are those whose path currently
        // resolves.
        var active = screens.Select(p => GameObject.Find(p)).Where(g => g != null).Select(g => g.name).ToList();
        Player.Log.WriteLine("screen: " + (active.Count > 0 ? string.Join(", ", active) : "(none)"));
        foreach (UILabel label in UnityEngine.Object.FindObjectsOfType(typeof(UILabel)))
            if (label.enabled && !string.IsNullOrEmpty(label.text)) Player.Log.WriteLine("  label " + PathOf(label.transform) + ": " + label.text);
        Player.Log.Flush();
    }

    /// <summary>
    /// Builds the path from the root down, for example "UI Root/Camera/Label".
    /// </summary>
    static string PathOf(Transform t) { return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name; }
}
