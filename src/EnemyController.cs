using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Spawns the selected level's enemy blocks at their spawn times in the song, and keeps the pools
/// that enemies, bullets and hit effects are taken from and returned to. Spawn points and
/// waypoints in the level file are viewport positions ((0,0) bottom left, (1,1) top right), like
/// the drop paths.
/// </summary>
public class EnemyController : MonoBehaviour
{
	public enum Sounds
	{
		None,
		EnemyDeath,
		EnemyShoot,
		BuzzSawDestroysEvent,
		SpawnBuzzsaw,
		SpawnBomb,
		SpawnSniper
	}

	/// <summary>
	/// The animation frames of one enemy type.
	/// </summary>
	[Serializable]
	public class EnemyArt
	{
		public Enemy.EnemyType enemyType;
		public Sprite[] activeFrames;
		public Sprite[] inactiveFrames;
	}

	static EnemyController instance;

	public static EnemyController Instance {
		get {
			if (instance == null) {
				instance = FindObjectOfType(typeof(EnemyController)) as EnemyController;
			}
			return instance;
		}
	}

	// A spawn time more than this far behind the song (after a SetTime jump or a checkpoint
	// restart) is passed over instead of spawning late.
	const float LATE_SPAWN = 1f;

	[SerializeField] Transform poolParent;
	[SerializeField] GameObject enemyPrefab;
	[SerializeField] GameObject bulletPrefab;
	[SerializeField] GameObject enemyDeathPrefab;
	[SerializeField] GameObject playerDeathPrefab;
	[SerializeField] GameObject hitPrefab;
	[SerializeField] GameObject nukeFalloutPrefab;
	[SerializeField] int enemyPoolSize = 10;
	[SerializeField] int bulletPoolSize = 30;
	[SerializeField] int effectPoolSize = 3;
	[SerializeField] float effectTime = 1f;
	[SerializeField] EnemyArt[] enemyArt;
	[SerializeField] Sprite[] enemyBulletFrames;

	[SerializeField] AudioClip enemyDeath;
	[SerializeField] AudioClip enemyShoot;
	[SerializeField] AudioClip buzzSawDestroysEvent;
	[SerializeField] AudioClip spawnBuzzsaw;
	[SerializeField] AudioClip spawnBomb;
	[SerializeField] AudioClip spawnSniper;

	List<GameObject> enemyPool;
	List<GameObject> bulletPool;
	List<GameObject> enemyDeathPool;
	List<GameObject> playerDeathPool;
	List<GameObject> hitPool;
	List<GameObject> falloutPool;

	// The next waypoint of each block, handed out in turn to the block's moving enemies.
	Dictionary<int, int> nextWayPoint = new Dictionary<int, int>();
	float lastSongTime;

	void Start()
	{
		enemyPool = BuildPool(enemyPrefab, enemyPoolSize, true);
		// Bullets are left active: their own Start hides them and hooks them to the pause.
		bulletPool = BuildPool(bulletPrefab, bulletPoolSize, false);
		enemyDeathPool = BuildPool(enemyDeathPrefab, effectPoolSize, true);
		playerDeathPool = BuildPool(playerDeathPrefab, effectPoolSize, true);
		hitPool = BuildPool(hitPrefab, effectPoolSize, true);
		falloutPool = BuildPool(nukeFalloutPrefab, effectPoolSize, true);
	}

	List<GameObject> BuildPool(GameObject prefab, int count, bool deactivate)
	{
		List<GameObject> pool = new List<GameObject>();
		for (int i = 0; i < count; i++) {
			GameObject obj = Instantiate(prefab) as GameObject;
			obj.transform.parent = poolParent;
			obj.transform.localScale = Vector3.one;
			if (deactivate) {
				obj.SetActive(false);
			}
			pool.Add(obj);
		}
		return pool;
	}

	static GameObject GetInactive(List<GameObject> pool)
	{
		foreach (GameObject obj in pool) {
			if (!obj.activeSelf) {
				return obj;
			}
		}
		return null;
	}

	#region Spawning
	/// <summary>
	/// Follows the music: every block spawns its next enemy once the song reaches that spawn time,
	/// cycling through the block's enemy types and spawn points. When the song goes back (a
	/// restart), the blocks are rewound to it. A block's enemies leave once its end time is
	/// reached.
	/// </summary>
	void Update()
	{
		if (!GamePlay.GameInProgress || Game.Paused || !GamePlay.MusicPlayer.isPlaying) {
			return;
		}
		List<LevelEventBlock> blocks = Game.Levels[Game.SelectedLevel].LevelBlocks;
		if (blocks == null) {
			return;
		}

		float songTime = GamePlay.MusicPlayer.time;
		if (songTime < lastSongTime) {
			RewindBlocks(blocks, songTime);
		}
		lastSongTime = songTime;

		for (int b = 0; b < blocks.Count; b++) {
			LevelEventBlock block = blocks[b];
			while (block.currentEnemySpawnIndex < block.spawnTimes.Length && block.spawnTimes[block.currentEnemySpawnIndex] <= songTime) {
				if (songTime - block.spawnTimes[block.currentEnemySpawnIndex] <= LATE_SPAWN) {
					SpawnEnemy(block, b);
				}
				block.currentEnemySpawnIndex++;
			}
			if (songTime >= block.blockEndTime) {
				RetireBlock(b);
			}
		}
	}

	void RewindBlocks(List<LevelEventBlock> blocks, float songTime)
	{
		nextWayPoint.Clear();
		foreach (LevelEventBlock block in blocks) {
			block.Reset();
			while (block.currentEnemySpawnIndex < block.spawnTimes.Length && block.spawnTimes[block.currentEnemySpawnIndex] < songTime) {
				block.currentEnemySpawnIndex++;
			}
		}
	}

	void SpawnEnemy(LevelEventBlock block, int blockIndex)
	{
		GameObject enemyObject = GetInactive(enemyPool);
		if (enemyObject == null) {
			Debug.LogWarning("Enemy pool is empty; skipping a spawn of block " + blockIndex);
			return;
		}

		int i = block.currentEnemySpawnIndex;
		EnemyTypeData typeData = block.EnemyTypes[i % block.EnemyTypes.Length];
		// A block without spawn points spawns at a random x near the top.
		Vector2 point = block.SpawnPoints.Count > 0 ? block.SpawnPoints[i % block.SpawnPoints.Count] : new Vector2(UnityEngine.Random.Range(0.1f, 0.9f), 0.85f);
		EnemyArt art = GetArt(typeData.enemyType);

		enemyObject.SetActive(true);
		enemyObject.GetComponent<Enemy>().StartEnemy(ViewportToWorld(point), typeData, art.activeFrames, art.inactiveFrames, blockIndex);
		PlaySound(typeData.spawnSound);
	}

	EnemyArt GetArt(Enemy.EnemyType enemyType)
	{
		foreach (EnemyArt art in enemyArt) {
			if (art.enemyType == enemyType) {
				return art;
			}
		}
		return new EnemyArt();
	}

	/// <summary>
	/// The block's enemies still out fade away through their Dying state, which returns them to
	/// the pool.
	/// </summary>
	void RetireBlock(int blockIndex)
	{
		foreach (GameObject enemyObject in enemyPool) {
			Enemy enemy = enemyObject.GetComponent<Enemy>();
			if (enemyObject.activeSelf && enemy.myEnemyBlock == blockIndex && enemy.state != Enemy.State.Dying) {
				enemy.state = Enemy.State.Dying;
			}
		}
	}

	static Vector3 ViewportToWorld(Vector2 point)
	{
		Vector3 world = Camera.main.ViewportToWorldPoint(new Vector3(point.x, point.y, 0f));
		world.z = 0f;
		return world;
	}

	/// <summary>
	/// The block's waypoints are handed out in turn; (-1,-1,-1) when the block has none.
	/// </summary>
	public Vector3 GetNextWayPoint(int blockIndex)
	{
		List<Vector2> wayPoints = Game.Levels[Game.SelectedLevel].LevelBlocks[blockIndex].Waypoints;
		if (wayPoints == null || wayPoints.Count == 0) {
			return new Vector3(-1f, -1f, -1f);
		}
		int next;
		nextWayPoint.TryGetValue(blockIndex, out next);
		nextWayPoint[blockIndex] = next + 1;
		return ViewportToWorld(wayPoints[next % wayPoints.Count]);
	}
	#endregion

	#region Pools
	public void ReturnToEnemyPool(GameObject enemyObject)
	{
		enemyObject.SetActive(false);
	}

	/// <summary>
	/// Hands out an idle bullet, active, with the enemy bullet's frames (enemyBullet) or the
	/// character's bullet frames; null when all are flying. The caller names, tags, places and
	/// starts it.
	/// </summary>
	public GameObject GetAvailableBullet(bool enemyBullet)
	{
		GameObject bullet = GetInactive(bulletPool);
		if (bullet == null) {
			return null;
		}
		bullet.GetComponent<UI2DSpriteAnimation>().frames = enemyBullet ? enemyBulletFrames : GamePlay.characterAnim.GetBulletAnimData().frames;
		bullet.SetActive(true);
		return bullet;
	}

	public void ReturnBulletToPool(GameObject bullet)
	{
		bullet.SetActive(false);
	}

	/// <summary>
	/// Level end, restart or menu: every enemy, bullet, effect and fallout goes back to its pool.
	/// </summary>
	public void ReturnAllEventsToPools()
	{
		StopAllCoroutines();
		foreach (List<GameObject> pool in new List<GameObject>[] { enemyPool, bulletPool, enemyDeathPool, playerDeathPool, hitPool, falloutPool }) {
			foreach (GameObject obj in pool) {
				obj.SetActive(false);
			}
		}
	}
	#endregion

	#region Effects
	public void HitAt(Vector3 position, float size)
	{
		ShowEffect(hitPool, position, size, effectTime);
	}

	public void ActivateEnemyDeathPrefab(Vector3 position)
	{
		ShowEffect(enemyDeathPool, position, 1f, effectTime);
	}

	public void ActivatePlayerDeathPrefab(Vector3 position)
	{
		ShowEffect(playerDeathPool, position, 1f, effectTime);
	}

	/// <summary>
	/// The nuke that landed at position explodes after its explosionDelay and leaves a kill zone of
	/// its explosionSize for its falloutTime.
	/// </summary>
	public void ActivateNUKEFallout(Vector3 position)
	{
		foreach (GameObject enemyObject in enemyPool) {
			if (enemyObject.activeSelf && enemyObject.transform.position == position) {
				Enemy nuke = enemyObject.GetComponent<Enemy>();
				StartCoroutine(DoNukeFallout(position, nuke.explosionSize, nuke.explosionDelay, nuke.falloutTime));
				return;
			}
		}
	}

	IEnumerator DoNukeFallout(Vector3 position, Vector2 size, float delay, float falloutTime)
	{
		yield return StartCoroutine(WaitUnpaused(delay));
		ActivateEnemyDeathPrefab(position);
		GameObject zone = GetInactive(falloutPool);
		if (zone == null) {
			yield break;
		}
		zone.transform.position = position;
		zone.SetActive(true);
		zone.SendMessage("SetSize", size, SendMessageOptions.DontRequireReceiver);
		yield return StartCoroutine(WaitUnpaused(falloutTime));
		zone.SetActive(false);
	}

	void ShowEffect(List<GameObject> pool, Vector3 position, float scale, float seconds)
	{
		GameObject effect = GetInactive(pool);
		if (effect != null) {
			StartCoroutine(DoShowEffect(effect, position, scale, seconds));
		}
	}

	IEnumerator DoShowEffect(GameObject effect, Vector3 position, float scale, float seconds)
	{
		effect.transform.position = position;
		effect.transform.localScale = Vector3.one * scale;
		effect.SetActive(true);
		yield return StartCoroutine(WaitUnpaused(seconds));
		effect.SetActive(false);
	}

	// Waits the given game time, not counting time spent paused.
	IEnumerator WaitUnpaused(float seconds)
	{
		while (seconds > 0f) {
			if (!Game.Paused) {
				seconds -= Time.deltaTime;
			}
			yield return null;
		}
	}
	#endregion

	public void PlaySound(Sounds sound)
	{
		AudioClip clip = null;
		switch (sound) {
			case Sounds.EnemyDeath:
				clip = enemyDeath;
				break;
			case Sounds.EnemyShoot:
				clip = enemyShoot;
				break;
			case Sounds.BuzzSawDestroysEvent:
				clip = buzzSawDestroysEvent;
				break;
			case Sounds.SpawnBuzzsaw:
				clip = spawnBuzzsaw;
				break;
			case Sounds.SpawnBomb:
				clip = spawnBomb;
				break;
			case Sounds.SpawnSniper:
				clip = spawnSniper;
				break;
		}
		if (clip != null) {
			NGUITools.PlaySound(clip);
		}
	}
}
