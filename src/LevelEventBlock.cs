/*
 * Holds one timed wave of a level: its enemy types, spawn and waypoint positions, and precomputed
 * spawn times; Reset rewinds the spawn index to the start.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[Serializable()]
public class LevelEventBlock
{
    public float startTime;
    public EnemyTypeData[] EnemyTypes;

    public List<Vector2> SpawnPoints;
    public List<Vector2> Waypoints;

    public float spawnDelay = 2;

    public float blockDuration = 1;

    public float blockEndTime;

    public float[] spawnTimes;

    public int currentEnemySpawnIndex;

    public void Reset()
    {
        currentEnemySpawnIndex = 0;
    }
}
