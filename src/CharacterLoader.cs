/*
 * Loads a character's sprites, sounds and name from an asset bundle into a CharacterAnimationData
 * and passes the result to a callback. GetLoadedCharacter is the entry point: it either hands back
 * the static _loadedCharacter cache at once or finds the scene's CharacterLoader and runs the
 * LoadCharacter coroutine on it. LoadCharacter reads the bundle's JSON "dataFile" and matches each
 * name listed there against the bundle's objects by exact name and type. The callback receives
 * either the filled data or an error string. FinishedLoadingCharacter is a handler that tells
 * these two results apart: it caches the data, or calls Game.Instance.ChangeCharacter(0) on an
 * error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JsonFx.Json;
using UnityEngine;
public class CharacterLoader : MonoBehaviour
{
    /// <summary>
    /// Filled only by FinishedLoadingCharacter. While it is non-null, GetLoadedCharacter returns it
    /// without loading again, unless the invincible branch applies.
    /// </summary>
    public static CharacterAnimationData _loadedCharacter = null;
    public static void GetLoadedCharacter(Action<object> handler)
    {
        // When either flag is set, the bundle named "Ken" is loaded whatever character is
        // selected. This branch neither reads nor writes the cache.
        if (Game.IsInvincible || Game.SetInvincibleOnReplay)
        {
            Debug.Log("<color=Red>Ken Mode? : " + Game.IsInvincible + "  OnReplay? : " + Game.SetInvincibleOnReplay + "</color>");
            // Requires an active CharacterLoader in the scene, because the coroutine must run on a
            // MonoBehaviour instance.
            var characterLoader = FindObjectOfType<CharacterLoader>();
            characterLoader.StartCoroutine(characterLoader.LoadCharacter("Ken", handler));
        }
        else
        {
            // On a cache hit the handler runs synchronously, before this method returns. On a miss
            // it runs later, when the coroutine finishes.
            if (_loadedCharacter == null)
            {
                var characterLoader = FindObjectOfType<CharacterLoader>();
                // Passes the selected character's display name. LoadCharacter strips spaces and
                // quote marks from it to build the file name.
                characterLoader.StartCoroutine(characterLoader.LoadCharacter(CharacterLibrary.CharacterList[Game.SelectedCharacter].displayName, handler));
            }
            else
            {
                if (handler != null)
                {
                    handler(_loadedCharacter);
                }
            }
        }
    }
    /// <summary>
    /// The checks compare exact runtime types, so each call runs at most one branch. A string is
    /// the error message that LoadCharacter sends when no bundle was loaded.
    /// </summary>
    void FinishedLoadingCharacter(object result)
    {
        if (result.GetType() == typeof(string))
        {
            Debug.LogError("FinishedLoadingCharacter Result: " + (string)result);
            Game.Instance.ChangeCharacter(0);
        }
        if (result.GetType() == typeof(CharacterAnimationData))
        {
            _loadedCharacter = (CharacterAnimationData)result;
            Debug.Log("Character loaded: " + _loadedCharacter.CharacterName + "\nStackTrace = " + StackTraceUtility.ExtractStackTrace());
        }
    }
    // will load a character from an asset bundle, return the loaded data to 
    // an IEnumerator that in-turn can call any handler method
    public IEnumerator LoadCharacter(string characterName, Action<object> onFinished)
    {
        // The bundle is <display name without ' ', '\'' and '"'>.character_android, downloaded into
        // DataPath; one not downloaded (the free first character) is read from the APK's assets.
        string path = System.IO.Path.Combine(CharacterLibrary.DataPath, characterName.Replace(" ", string.Empty).Replace("'", string.Empty).Replace("\"", string.Empty) + ".character_android");
        WWW www = new WWW(System.IO.File.Exists(path) ? "file://" + path : "jar:file://" + Application.dataPath + "!/assets/" + System.IO.Path.GetFileName(path));
        // Suspends the coroutine until the request finishes, whether it succeeded or failed.
        yield return www;

        // A load error is logged here; execution continues and relies on the bundle being null to
        // skip parsing and hand onFinished an error message.
        if (www.error != null)
        {
            Debug.LogError("Could not load file at : " + characterName + ".unity3d" + "\nWWW ERROR: " + www.error + " (Path: " + path + ")\nStackTrace = " + StackTraceUtility.ExtractStackTrace());
        }
        var bundle = www.assetBundle;
        if (bundle != null)
        {
            Debug.Log("Loaded: " + bundle.name);
            // When the bundle has no "dataFile" TextAsset, returnData stays empty. The first key
            // lookup below then throws KeyNotFoundException, which ends the coroutine before
            // onFinished is called.
            var TextFile = bundle.Load("dataFile") as TextAsset;
            Dictionary<string, object> returnData = new Dictionary<string, object>();
            if (TextFile != null)
            {
                returnData = JsonReader.Deserialize(TextFile.text, typeof(Dictionary<string, object>)) as Dictionary<string, object>;
            }
            // The objects are loaded before the Unload call below. Every later lookup scans this
            // array for an object with a matching name and exact type.
            UnityEngine.Object[] objects = bundle.LoadAll();
            // Unload(false) frees the bundle but keeps the objects from LoadAll, so the same
            // bundle can be loaded again later.
            bundle.Unload(false);
            var data = new CharacterAnimationData();
            foreach (var o in objects)
            {
                Debug.Log("Loaded: " + o.name);
                // The JSON values for CharacterSheet, BulletSound and DeathSound must be strings.
                // They are compared to object names as they are, with no cleanup.
                if (o.name == (string)returnData["CharacterSheet"] && o.GetType() == typeof(Texture2D))
                    data.CharacterSheet = (Texture2D)o;
                if (o.name == (string)returnData["BulletSound"] && o.GetType() == typeof(AudioClip))
                    data.shootSound = (AudioClip)o;
                if (o.name == (string)returnData["DeathSound"] && o.GetType() == typeof(AudioClip))
                    data.deathSound = (AudioClip)o;
            }
            // The value is serialized back to JSON text and split on '|'. Each piece is then
            // cleaned of brackets, backslashes, quotes and parentheses, and '-' becomes '_'. For
            // example, "idle-1|idle-2" serializes to "\"idle-1|idle-2\"", which splits into
            // "\"idle-1" and "idle-2\"" and cleans to "idle_1" and "idle_2".
            var IdleFrames = JsonWriter.Serialize(returnData["IdleFrames"]);
            var Idle = IdleFrames.Split('|');
            List<Sprite> idleSprites = new List<Sprite>();
            // Sprites are added in the order the names are listed, and every matching object is
            // added. A name with no matching sprite is skipped, so the array can be shorter than
            // the list.
            foreach (var i in Idle)
            {
                var str = i.Replace("[", "").Replace("\\", "").Replace("\"", "").Replace("]", "").Replace("(", "").Replace(")", "").Replace("-", "_");
                foreach (var o in objects)
                {
                    if (o.name == str && o.GetType() == typeof(Sprite))
                        idleSprites.Add((Sprite)o);
                }
            }
            data.idleFrames = idleSprites.ToArray();
            // Walk frames are built the same way as idle frames.
            var WalkFrames = JsonWriter.Serialize(returnData["WalkFrames"]);
            var Walk = WalkFrames.Split('|');
            List<Sprite> walkSprites = new List<Sprite>();
            foreach (var i in Walk)
            {
                var str = i.Replace("[", "").Replace("\\", "").Replace("\"", "").Replace("]", "").Replace("(", "").Replace(")", "").Replace("-", "_");
                foreach (var o in objects)
                {
                    if (o.name == str && o.GetType() == typeof(Sprite))
                        walkSprites.Add((Sprite)o);
                }
            }
            data.walkFrames = walkSprites.ToArray();
            // Winner frames are built the same way as idle frames.
            var WinnerFrame = JsonWriter.Serialize(returnData["WinnerFrame"]);
            var Winner = WinnerFrame.Split('|');
            List<Sprite> winnerSprites = new List<Sprite>();
            foreach (var i in Winner)
            {
                var str = i.Replace("[", "").Replace("\\", "").Replace("\"", "").Replace("]", "").Replace("(", "").Replace(")", "").Replace("-", "_");
                foreach (var o in objects)
                {
                    if (o.name == str && o.GetType() == typeof(Sprite))
                        winnerSprites.Add((Sprite)o);
                }
            }
            data.winnerFrames = winnerSprites.ToArray();
            // Dead frames are built the same way as idle frames.
            var DeadFrames = JsonWriter.Serialize(returnData["DeadFrames"]);
            var Dead = DeadFrames.Split('|');
            List<Sprite> deadSprites = new List<Sprite>();
            foreach (var i in Dead)
            {
                var str = i.Replace("[", "").Replace("\\", "").Replace("\"", "").Replace("]", "").Replace("(", "").Replace(")", "").Replace("-", "_");
                foreach (var o in objects)
                {
                    if (o.name == str && o.GetType() == typeof(Sprite))
                        deadSprites.Add((Sprite)o);
                }
            }
            data.deadFrames = deadSprites.ToArray();
            // Dying frames are built the same way as idle frames.
            var DyingFrames = JsonWriter.Serialize(returnData["DyingFrames"]);
            var Dying = DyingFrames.Split('|');
            List<Sprite> dyingSprites = new List<Sprite>();
            foreach (var i in Dying)
            {
                var str = i.Replace("[", "").Replace("\\", "").Replace("\"", "").Replace("]", "").Replace("(", "").Replace(")", "").Replace("-", "_");
                foreach (var o in objects)
                {
                    if (o.name == str && o.GetType() == typeof(Sprite))
                        dyingSprites.Add((Sprite)o);
                }
            }
            data.dyingFrames = dyingSprites.ToArray();
            // WinnerScreen is a single name and is cleaned without splitting. If several sprites
            // match, the last one in the objects array is kept.
            var WinnerScreen = JsonWriter.Serialize(returnData["WinnerScreen"]);
            var WS = WinnerScreen.Replace("[", "").Replace("\\", "").Replace("\"", "").Replace("]", "").Replace("(", "").Replace(")", "").Replace("-", "_");
            foreach (var o in objects)
            {
                if (o.name == WS && o.GetType() == typeof(Sprite))
                    data.medalScreenFrame = (Sprite)o;
            }
            // Both bullet frame arrays have a fixed length of 3, filled from shootFrame1–3 and
            // FShootFrame1–3. A frame whose name does not match any sprite stays null.
            data.bullet = new BulletAnimationData();
            data.bullet.frames = new Sprite[3];
            data.fastBullet = new BulletAnimationData();
            data.fastBullet.frames = new Sprite[3];
            // BulletAtlas is cast straight to string and used uncleaned, unlike the frame names.
            var BulletAtlas = (string)returnData["BulletAtlas"];
            foreach (var o in objects)
            {
                if (o.name == BulletAtlas && o.GetType() == typeof(Texture2D))
                    data.bullet.texture = (Texture2D)o;
            }
            // The three shootFrame values fill data.bullet.frames[0..2] in order.
            var shootFrame1 = JsonWriter.Serialize(returnData["shootFrame1"]);
            var SF1 = shootFrame1.Replace("[", "").Replace("\\", "").Replace("\"", "").Replace("]", "").Replace("(", "").Replace(")", "").Replace("-", "_");
            foreach (var o in objects)
            {
                if (o.name == SF1 && o.GetType() == typeof(Sprite))
                    data.bullet.frames[0] = (Sprite)o;
            }
            var shootFrame2 = JsonWriter.Serialize(returnData["shootFrame2"]);
            var SF2 = shootFrame2.Replace("[", "").Replace("\\", "").Replace("\"", "").Replace("]", "").Replace("(", "").Replace(")", "").Replace("-", "_");
            foreach (var o in objects)
            {
                if (o.name == SF2 && o.GetType() == typeof(Sprite))
                    data.bullet.frames[1] = (Sprite)o;
            }
            var shootFrame3 = JsonWriter.Serialize(returnData["shootFrame3"]);
            var SF3 = shootFrame3.Replace("[", "").Replace("\\", "").Replace("\"", "").Replace("]", "").Replace("(", "").Replace(")", "").Replace("-", "_");
            foreach (var o in objects)
            {
                if (o.name == SF3 && o.GetType() == typeof(Sprite))
                    data.bullet.frames[2] = (Sprite)o;
            }
            // The three FShootFrame values fill data.fastBullet.frames[0..2] in order.
            var FShootFrame1 = JsonWriter.Serialize(returnData["FShootFrame1"]);
            var FSF1 = FShootFrame1.Replace("[", "").Replace("\\", "").Replace("\"", "").Replace("]", "").Replace("(", "").Replace(")", "").Replace("-", "_");
            foreach (var o in objects)
            {
                if (o.name == FSF1 && o.GetType() == typeof(Sprite))
                    data.fastBullet.frames[0] = (Sprite)o;
            }
            var FShootFrame2 = JsonWriter.Serialize(returnData["FShootFrame2"]);
            var FSF2 = FShootFrame2.Replace("[", "").Replace("\\", "").Replace("\"", "").Replace("]", "").Replace("(", "").Replace(")", "").Replace("-", "_");
            foreach (var o in objects)
            {
                if (o.name == FSF2 && o.GetType() == typeof(Sprite))
                    data.fastBullet.frames[1] = (Sprite)o;
            }
            var FShootFrame3 = JsonWriter.Serialize(returnData["FShootFrame3"]);
            var FSF3 = FShootFrame3.Replace("[", "").Replace("\\", "").Replace("\"", "").Replace("]", "").Replace("(", "").Replace(")", "").Replace("-", "_");
            foreach (var o in objects)
            {
                if (o.name == FSF3 && o.GetType() == typeof(Sprite))
                    data.fastBullet.frames[2] = (Sprite)o;
            }
            // inject character name into animation data
            data.CharacterName = (string)returnData["CharacterName"];
            // send loaded data to the onFinished delegate as a CharacterAnimationData
            if (onFinished != null) onFinished(data);
        }
        else
        {
            // A failed download also ends up here, because it yields no bundle. onFinished then
            // gets a string instead of CharacterAnimationData.
            Debug.LogError("Did not load bundle: " + characterName + ".unity3d");
            if (onFinished != null) onFinished("Did not load bundle: " + characterName);
        }
        // Reached after both the success and the error branch. It is not reached when an exception
        // ended the coroutine earlier.
        www.Dispose();
    }
}

/// <summary>
/// Holds the assets of one character as built by LoadCharacter. Each frame array lists sprites in
/// the order their names appear in the bundle's dataFile.
/// </summary>
[Serializable]
public class CharacterAnimationData
{
    public string CharacterName;
    public Texture2D CharacterSheet;
    public Sprite[] idleFrames;
    public Sprite[] walkFrames;
    public Sprite[] winnerFrames;
    public Sprite[] deadFrames;
    public Sprite[] dyingFrames;
    public Sprite medalScreenFrame;
    public BulletAnimationData bullet;
    public BulletAnimationData fastBullet;
    public AudioClip deathSound;
    public AudioClip shootSound;
}

/// <summary>
/// A bullet's texture and its animation frames. LoadCharacter always creates the frames array with
/// three entries.
/// </summary>
[Serializable]
public class BulletAnimationData
{
    public Texture2D texture;
    public Sprite[] frames;
}
