/*
 * Describes one level's settings and loads its runtime data. Most members are plain configuration
 * fields, and Clone makes a shallow copy. LoadPaths asks a coroutine on Game.Instance for the drop
 * paths named by DropTypeFilename and stores them when its callback runs. LoadLevelBlocks finds
 * the selected level's JSON text asset among GamePlay.levelBundleFiles and turns each block entry
 * into a LevelEventBlock, filling defaults for missing keys and precomputing spawn times, then
 * writes the list to the selected entry of Game.Levels. Unload clears and releases both lists, so
 * it expects both to have been loaded.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using JsonFx.Json;

[Serializable()]
public class Level : System.ICloneable
{
    public int levelID;
    public string LevelName;
    public int groupID;

    public string medalAudioStock;
    public string medalAudioShadyHype;
    public string medalName;

    public string medalImageFilename;
    public string battleNumber;

    public bool isBonusRoundLevel;
    public string LevelDisplayName;
    public string eventScriptFilename;

    public UnityEngine.Color NameColor;
    public int Cost;
    public int TotalEventCount;
    public int firstWinCoinReward;
    public int replayWinCoinReward;

    public string bucketName;
    public int[] Checkpoints;

    public string introText = "";

    public string LevelButtonImageName;
    public string CenterfoldImageName;
    public bool isExtreme;

    public string LevelBlocksFilename;
    public string DropTypeFilename;
    public string SongID;

    public string background;
    public string floor;

    public string AtlasFilename;

    /// <summary>
    /// One array of 3D points per path; null until the LoadPaths callback assigns it.
    /// </summary>
    [SerializeField]
    public List<Vector3[]> DropPaths;

    public DropType DropOrder;
    public float eventVerticalDropTime;
    public string WinConditionText = "";
    public string GameOverSubtext = "";

    public int bulletCount;
    public bool showBulletDisplay;
    public bool showShieldDisplay;
    public bool ShieldPuzzle;

    public List<LevelEventBlock> LevelBlocks;

    /// <summary>
    /// MemberwiseClone copies field values only, so the copy shares the same lists and arrays with
    /// this level, and clearing LevelBlocks or DropPaths on one empties them for the other too.
    /// </summary>
    public object Clone()
    {
        return this.MemberwiseClone();
    }

    public void LoadPaths()
    {
        // The callback runs when the coroutine delivers the paths, so DropPaths may not be set yet
        // when this method returns.
        Game.Instance.StartCoroutine(Game.Instance.DoLoadPaths(DropTypeFilename, (paths) =>
        {
            DropPaths = paths;
        }));
    }

    public void LoadLevelBlocks()
    {
        // Reset first, so if no asset is found below, this level is left with an empty block list
        // rather than the previous one.
        LevelBlocks = new List<LevelEventBlock>();

        // The file name comes from the level selected in Game.Levels, not from this instance's own
        // field; a LevelBlocksFilename of Level3 is looked up as an asset named Level3.level.
        var levelFileName = Game.Levels[Game.SelectedLevel].LevelBlocksFilename + ".level";
        var asset = GamePlay.levelBundleFiles.FirstOrDefault(s => s.name == levelFileName);
        if (asset == null)
        {
            // A generic asset named LevelFile is used when the level has no file of its own.
            asset = GamePlay.levelBundleFiles.FirstOrDefault(s => s.name == "LevelFile");
        }
        if (asset == null)
        {
            return;
        }

        var jsonFileData = asset as TextAsset;

        var stringData = jsonFileData.ToString();
        Dictionary<String, object> jsonData = JsonReader.Deserialize<Dictionary<string, object>>(stringData);

        // LevelBlocks must be an array of JSON objects; each one becomes a LevelEventBlock, kept
        // in file order.
        var jsonBlocks = jsonData["LevelBlocks"] as Dictionary<string, object>[];
        var blocks = new List<LevelEventBlock>();

        foreach (var jsonBlock in jsonBlocks)
        {
            var eventBlock = new LevelEventBlock();
            var types = new List<EnemyTypeData>();

            // Each block needs an EnemyTypes array; every entry yields one EnemyTypeData, and any
            // key it omits takes the value in its else branch.
            var jsonTypes = jsonBlock["EnemyTypes"] as Dictionary<string, object>[];
            foreach (var t in jsonTypes)
            {
                // Create new EnemyData
                var enemyTypeData = new EnemyTypeData();
                // type
                if (t.ContainsKey("type"))
                {
                    //checks mainly for typos in the json file
                    var checkTypes = Enum.GetNames(typeof(Enemy.EnemyType));
                    // A name that matches no enum member is only reported here; Enum.Parse below
                    // still throws ArgumentException for it.
                    bool isType = false;
                    for (int i = 0; i < checkTypes.Length; i++)
                    {
                        // The match ignores case, as Enum.Parse below does.
                        if (checkTypes[i].ToUpper() == t["type"].ToString().ToUpper())
                        {
                            isType = true;
                            break;
                        }
                    }
                    if (!isType)
                    {
                        _ScriptIssueReporter.AddIssue("Enemy Name does not exist: " + t["type"]);
                    }

                    enemyTypeData.enemyType = (Enemy.EnemyType)System.Enum.Parse(typeof(Enemy.EnemyType), (string)t["type"], true);
                    // Only these three types get a spawn sound; the others keep the spawnSound
                    // default of EnemyTypeData.
                    switch (enemyTypeData.enemyType)
                    {
                        case Enemy.EnemyType.BUZZSAW:
                            enemyTypeData.spawnSound = EnemyController.Sounds.SpawnBuzzsaw;
                            break;
                        case Enemy.EnemyType.NUKE:
                            enemyTypeData.spawnSound = EnemyController.Sounds.SpawnBomb;
                            break;
                        case Enemy.EnemyType.SNIPER:
                            enemyTypeData.spawnSound = EnemyController.Sounds.SpawnSniper;
                            break;
                        default:
                            break;
                    }

                }
                else
                {
                    enemyTypeData.enemyType = Enemy.EnemyType.BUZZSAW;
                    enemyTypeData.spawnSound = EnemyController.Sounds.SpawnBuzzsaw;
                }
                // health
                if (t.ContainsKey("health"))
                {
                    // A direct unboxing cast, so the JSON value must already be a boxed int; the
                    // number fields below go through Convert.ToSingle, which accepts any numeric
                    // type.
                    enemyTypeData.health = (int)t["health"];
                }
                else
                {
                    enemyTypeData.health = 1;
                }

                // size
                if (t.ContainsKey("size"))
                {
                    var jsonSize = t["size"] as Dictionary<string, object>;
                    // A size object needs both x and y keys.
                    enemyTypeData.size = new Vector2(Convert.ToSingle(jsonSize["x"]), Convert.ToSingle(jsonSize["y"]));
                }
                else
                {
                    enemyTypeData.size = new Vector2(128, 128);
                }

                // activateTime
                if (t.ContainsKey("activateTime"))
                {
                    enemyTypeData.activateTime = Convert.ToSingle(t["activateTime"]);
                }
                else
                {
                    enemyTypeData.activateTime = 1f;
                }

                //	movementSpeed
                if (t.ContainsKey("movementSpeed"))
                {
                    enemyTypeData.movementSpeed = Convert.ToSingle(t["movementSpeed"]);
                }
                else
                {
                    enemyTypeData.movementSpeed = 1f;
                }

                //	allowMovement
                if (t.ContainsKey("allowMovement"))
                {
                    // Like health, an unboxing cast, so the value must be a JSON boolean.
                    enemyTypeData.allowMovement = (bool)t["allowMovement"];
                }
                else
                {
                    enemyTypeData.allowMovement = false;
                }

                // bulletSpeed
                if (t.ContainsKey("bulletSpeed"))
                {
                    enemyTypeData.bulletSpeed = Convert.ToSingle(t["bulletSpeed"]);
                }
                else
                {
                    enemyTypeData.bulletSpeed = 0f;
                }

                // shotDelay
                if (t.ContainsKey("shotDelay"))
                {
                    enemyTypeData.shotDelay = Convert.ToSingle(t["shotDelay"]);
                }
                else
                {
                    enemyTypeData.shotDelay = 2f;
                }

                // explosionSize
                if (t.ContainsKey("explosionSize"))
                {
                    var jsonSize = t["explosionSize"] as Dictionary<string, object>;
                    enemyTypeData.explosionSize = new Vector2(Convert.ToSingle(jsonSize["x"]), Convert.ToSingle(jsonSize["y"]));
                }
                else
                {
                    enemyTypeData.explosionSize = new Vector2(128, 128);
                }

                // explosionDelay
                if (t.ContainsKey("explosionDelay"))
                {
                    enemyTypeData.explosionDelay = Convert.ToSingle(t["explosionDelay"]);
                }
                else
                {
                    enemyTypeData.explosionDelay = 1f;
                }

                // falloutTime
                if (t.ContainsKey("falloutTime"))
                {
                    enemyTypeData.falloutTime = Convert.ToSingle(t["falloutTime"]);
                }
                else
                {
                    enemyTypeData.falloutTime = 2f;
                }

                types.Add(enemyTypeData);
            }

            eventBlock.EnemyTypes = types.ToArray();

            if (jsonBlock.ContainsKey("SpawnDelay"))
            {
                eventBlock.spawnDelay = Convert.ToSingle(jsonBlock["SpawnDelay"]);
            }
            else
            {
                eventBlock.spawnDelay = 3f;
            }

            if (jsonBlock.ContainsKey("StartTime"))
            {
                eventBlock.startTime = Convert.ToSingle(jsonBlock["StartTime"]);
            }
            else
            {
                eventBlock.startTime = 5f;
            }

            if (jsonBlock.ContainsKey("BlockDuration"))
            {
                eventBlock.blockDuration = Convert.ToSingle(jsonBlock["BlockDuration"]);
            }
            else
            {
                eventBlock.blockDuration = 90f;
            }

            // Fill Spawn Times
            var spawnArr = new List<float>();
            // One spawn time every spawnDelay from startTime up to, but not including, startTime +
            // blockDuration. With the defaults 5, 3 and 90, times run 5, 8, ... 92: 30 entries.
            // spawnDelay must be positive or the loop never ends; a duration of zero or less
            // leaves the array empty.
            for (var i = eventBlock.startTime; i < eventBlock.blockDuration + eventBlock.startTime; i += eventBlock.spawnDelay)
            {
                spawnArr.Add(i);
            }

            eventBlock.spawnTimes = spawnArr.ToArray();

            eventBlock.SpawnPoints = new List<Vector2>();
            // With the defaults this is 95, after the last spawn time of 92.
            eventBlock.blockEndTime = eventBlock.startTime + eventBlock.blockDuration;

            // SpawnPoints is optional; without it the list stays empty rather than null.
            if (jsonBlock.ContainsKey("SpawnPoints"))
            {
                var jsonPoints = jsonBlock["SpawnPoints"] as Dictionary<string, object>[];
                foreach (var p in jsonPoints)
                {
                    var spawnPoint = new Vector2(Convert.ToSingle(p["x"]), Convert.ToSingle(p["y"]));
                    eventBlock.SpawnPoints.Add(spawnPoint);
                }
            }

            // Add waypoints
            eventBlock.Waypoints = new List<Vector2>();
            // The JSON key is WayPoints, with a capital P, unlike the field; without it the list
            // stays empty.
            if (jsonBlock.ContainsKey("WayPoints"))
            {
                var jsonWayPoints = jsonBlock["WayPoints"] as Dictionary<string, object>[];
                foreach (var p in jsonWayPoints)
                {
                    var waypoint = new Vector2(Convert.ToSingle(p["x"]), Convert.ToSingle(p["y"]));
                    eventBlock.Waypoints.Add(waypoint);
                }
            }

            blocks.Add(eventBlock);
        }

        // Blocks are stored on the selected level; this instance's LevelBlocks holds them only if
        // it is that same entry, otherwise it keeps the empty list set at the start.
        Game.Levels[Game.SelectedLevel].LevelBlocks = blocks;
    }

    public void Unload()
    {
        // Both lists must be non-null here, so call this only after LoadLevelBlocks and after the
        // LoadPaths callback has run.
        LevelBlocks.Clear();
        LevelBlocks = null;
        DropPaths.Clear();
        DropPaths = null;
    }

    public enum DropType
    {
        Normal = 0,
        Random = 1,
    };
}
