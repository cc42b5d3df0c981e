/*
 * Periodically places power-up pickups, shield or nitrogen, taken from two pools, at random
 * obstacle-free points kept clear of eggs and other powers. StartPowerSpawner deactivates and
 * forgets every pickup spawned so far, then restarts the single coroutine that calls SpawnPower
 * once every delayBetweenSpawns seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PowerSpawner : MonoBehaviour
{
	public PoolerScript nitrogenPooler;
	public PoolerScript shieldPooler;
	public int nitrogenPowerDuration;
	public int shieldPowerDuration;
	public float playerSpeedMultiplier;
	[Range(0, 100)]
	public int chanceForShield;

	public float delayBetweenSpawns;
	/// <summary>
	/// Handle to the running loop, so a restart stops it first and two loops never run at once.
	/// </summary>
	Coroutine spawnerRoutine;

	public GameObject shieldEffect;
	internal List<GameObject> spawnedPowers;

	internal static PowerSpawner Instance { get; set; }
	private void Awake()
	{
		Instance = this;
		spawnedPowers = new List<GameObject>();
	}

	internal void StartPowerSpawner()
	{
		foreach (var item in spawnedPowers)
		{
			item.SetActive(false);
		}
		spawnedPowers.Clear();

		if (spawnerRoutine != null)
		{
			StopCoroutine(spawnerRoutine);
		}
		spawnerRoutine = StartCoroutine(SpawnerRoutine());
	}

	IEnumerator SpawnerRoutine()
	{
		while (true)
		{
			SpawnPower();
			yield return new WaitForSeconds(delayBetweenSpawns);
		}
	}

	void SpawnPower()
	{
		var pos = LevelManager.Instance.GetRandomObstacleFreePoint();

		// Up to 100 tries to find a point with no Egg or Power collider within radius 2; if all
		// fail, the last point is used anyway.
		for (int i = 0; i < 100; i++)
		{
			int layerMask = 1 << LayerMask.NameToLayer("Egg") | 1 << LayerMask.NameToLayer("Power");
			if (Physics.OverlapSphere(pos, 2, layerMask).Length == 0)
				break;

			pos = LevelManager.Instance.GetRandomObstacleFreePoint();
		}

		var go = GetPower();
		pos.y = 0;
		go.transform.position = pos;
		go.SetActive(true);

		spawnedPowers.Add(go);
	}

	private GameObject GetPower()
	{
		// Range(0, 100) yields 0 to 99, so chanceForShield 30 picks a shield for r 0 to 29, which
		// is 30 percent; 0 never picks it and 100 always does.
		int r = Random.Range(0, 100);
		if (r < chanceForShield)
		{
			return shieldPooler.GetPooledObject();
		}
		return nitrogenPooler.GetPooledObject();
	}



}
