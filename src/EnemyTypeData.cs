using System;
using UnityEngine;

/// <summary>
/// One enemy kind of a level block. Level.LoadLevelBlocks fills it from the level file (its
/// defaults are the file's defaults), Enemy.StartEnemy copies it into the enemy, and
/// EnemyController plays its spawnSound.
/// </summary>
[Serializable]
public class EnemyTypeData
{
	public Enemy.EnemyType enemyType = Enemy.EnemyType.BUZZSAW;
	public EnemyController.Sounds spawnSound = EnemyController.Sounds.None;
	public int health = 1;
	public Vector2 size = new Vector2(128, 128);
	public float activateTime = 1f;
	public float movementSpeed = 1f;
	public bool allowMovement;

	// bullet stuff
	public float bulletSpeed;
	public float shotDelay = 2f;

	// nuke stuff
	public Vector2 explosionSize = new Vector2(128, 128);
	public float explosionDelay = 1f;
	public float falloutTime = 2f;
}
