/*
 * Places eggs from two pools at random obstacle-free points: a batch at the start, then a steady
 * rate while the game runs. Each frame it makes every spawned egg wander, moves it, and during
 * play checks it for collection. Settings come from the Android fields in Awake, and UiManager
 * cheat values may replace them when SpawnInitialEggs runs. That routine should finish its setup
 * before StartEggSpawner, which reads the delay once. Egg removes itself from spawnedEggs when
 * disabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EggSpawner : MonoBehaviour
{
    internal static EggSpawner Instance { get; set; }
    public PoolerScript eggPooler;
    public PoolerScript eggGolderPooler;
    [Range(0, 100)]
    public int chanceForGoldenEggAndroid;
    [Range(0, 100)]
    public int chanceForGoldenEggIos;
    int chanceForGoldenEgg;
    public int initialNumEggsAndroid;
    public int initialNumEggsIos;
    int initialNumEggs;
    public float eggsPerSecondAndroid;
    public float eggsPerSecondIos;
    float delayBetweenSpawns;
    internal List<Egg> spawnedEggs;
    Coroutine spawnerRoutine;
    public float eggMovementLerpVal;
    float deltaTime;

    void Awake()
    {
        Instance = this;
        spawnedEggs = new List<Egg>();
        // For example, 2 eggs per second gives a delay of 0.5 seconds.
        delayBetweenSpawns = 1f / eggsPerSecondAndroid;
        chanceForGoldenEgg = chanceForGoldenEggAndroid;
        initialNumEggs = initialNumEggsAndroid;
    }

    internal void SpawnInitialEggs()
    {
        StartCoroutine(SpawnInitialEggsRoutine());
    }

    IEnumerator SpawnInitialEggsRoutine()
    {
        if (UiManager.Instance.isCheatOn)
        {
            if (UiManager.Instance.eggsPerSecond > 0)
            {
                delayBetweenSpawns = 1f / UiManager.Instance.eggsPerSecond;
            }
            else
            {
                // -1 marks timed spawning as off, and SpawnerRoutine stops when it sees it.
                delayBetweenSpawns = -1;
            }
            initialNumEggs = UiManager.Instance.startingEggs;
            chanceForGoldenEgg = UiManager.Instance.goldenEggChance;
        }
        WaitForSeconds delay = new WaitForSeconds(0.05f);
        for (int i = 0; i < initialNumEggs; i++)
        {
            SpawnEggAtRandomPosition();
            // Yields after eggs 0, 50, 100 and so on to spread a big batch over frames; 120 eggs
            // means three pauses.
            if (i % 50 == 0)
                yield return delay;
        }
    }
    internal void StartEggSpawner()
    {
        spawnerRoutine = StartCoroutine(SpawnerRoutine());
    }
    IEnumerator SpawnerRoutine()
    {
        // The delay is read once, so later changes don't reach a routine that is already running.
        WaitForSeconds delay = new WaitForSeconds(delayBetweenSpawns);
        while (true)
        {
            // Once gameRunning is false the routine ends, and it must be started again to resume.
            if (!LevelManager.Instance.gameRunning || delayBetweenSpawns == -1)
            {
                yield break;
            }
            SpawnEggAtRandomPosition();
            yield return delay;
        }
    }

    void SpawnEggAtRandomPosition()
    {
        Vector3 spawnPos = LevelManager.Instance.GetRandomObstacleFreePoint();
        SpawnEgg(spawnPos);
    }

    void SpawnEgg(Vector3 spawnPos)
    {
        // Eggs are placed at ground height y = 0, whatever point was given.
        spawnPos.y = 0;
        GameObject egg = GetRandomEgg();
        egg.transform.position = spawnPos;
        egg.SetActive(true);
        spawnedEggs.Add(egg.GetComponent<Egg>());
    }

    internal void SpawnNormalEgg(Vector3 spawnPos)
    {
        spawnPos.y = 0;
        GameObject egg = GetNormalEgg();
        egg.transform.position = spawnPos;
        egg.SetActive(true);
        spawnedEggs.Add(egg.GetComponent<Egg>());
    }

    GameObject GetRandomEgg()
    {
        // Random.Range(0,100) gives 0 to 99, so a chance of 25 gives gold on 25 of the 100 values;
        // 0 never does, and 100 always does.
        if (Random.Range(0, 100) < chanceForGoldenEgg)
        {
            return eggGolderPooler.GetPooledObject();
        }
        return eggPooler.GetPooledObject();
    }
    GameObject GetNormalEgg()
    {
        return eggPooler.GetPooledObject();
    }

    void Update()
    {
        LevelManager lm = LevelManager.Instance;
        deltaTime = Time.deltaTime;
        for (int i = 0; i < spawnedEggs.Count; i++)
        {
            Egg egg = spawnedEggs[i];
            egg.Wander(deltaTime);
            // Moves a fraction of one frame's step: with a value of 1 the egg moves the full
            // dir*deltaTime, and with 0.5 it moves half.
            egg.myTransform.position = Vector3.Lerp(egg.myTransform.position, egg.myTransform.position + egg.dir * deltaTime,eggMovementLerpVal);
            if (lm.gameRunning)
            {
                egg.CheckPlayerCollision(deltaTime);
            }
        }
    }
}
