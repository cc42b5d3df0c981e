/*
 * Hands out AudioSources from the inherited pool in round-robin order, starting one past the last
 * index used and returning the first one that is not playing. When every source is busy, a new
 * pooled object is created, named with its number and added to the pool, so the pool only grows.
 */
using System.Collections.Generic;
using UnityEngine;

public class AudioSourcePoolerScript : PoolerScript
{
    internal List<AudioSource> pooledSources;

    internal void Init()
    {
        pooledSources = new List<AudioSource>(pooledAmount);

        foreach (GameObject pooled in pooledObjects)
        {
            pooled.SetActive(true);
            pooledSources.Add(pooled.GetComponent<AudioSource>());
        }
    }

    internal AudioSource GetFreeAudioSource()
    {
        for (int i = 0; i < pooledAmount; i++)
        {
            index++;

            if (index == pooledAmount)
            {
                index = 0;
            }

            // Before Init has filled pooledSources, this returns null and no sound plays.
            if (pooledSources == null || pooledSources[index] == null)
                return null;

            if (!pooledSources[index].isPlaying)
            {
                return pooledSources[index];
            }
        }

        GameObject newObject = Instantiate(pooledObject, gameObject.transform);
        newObject.name = pooledObjectName + " - " + pooledAmount;
        pooledAmount++;

        pooledSources.Add(newObject.GetComponent<AudioSource>());
        return newObject.GetComponent<AudioSource>();
    }
}
