/*
 * Keeps a reusable set of copies of one prefab. It is filled in Awake, handed out in turn to
 * whoever asks, and grows by one whenever every copy is active.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PoolerScript : MonoBehaviour
{
    public string pooledObjectName;
    public int pooledAmount = 40;
    public GameObject pooledObject;
    /// <summary>
    /// -1 makes the first scan start at slot 0.
    /// </summary>
    internal int index = -1;

    internal List<GameObject> pooledObjects;

    public bool enableObjectOnInstantiate;

    private void Awake()
    {
        StartCoroutine(AwakeRoutine());
    }

    /// <summary>
    /// Runs synchronously up to its first yield, so the list exists once Awake returns. When
    /// enableObjectOnInstantiate is set, the copies stay active for one frame so their Awake and
    /// OnEnable run at load, then they are deactivated.
    /// </summary>
    IEnumerator AwakeRoutine()
    {
        if (pooledObject != null)
        {
            pooledObjects = new List<GameObject>();
            for (int i = 0; i < pooledAmount; i++)
            {
                GameObject temp = Instantiate(pooledObject, gameObject.transform);
                temp.name = pooledObjectName + " - " + i;
                temp.SetActive(enableObjectOnInstantiate);

                pooledObjects.Add(temp);
            }


            if (enableObjectOnInstantiate)
            {
                yield return null;
                foreach (var go in pooledObjects)
                {
                    go.SetActive(false);
                }


            }
        }
    }

    /// <summary>
    /// Scans at most pooledAmount slots, starting after the last one handed out and wrapping past
    /// the end. Example: with 40 slots and index 39, the scan starts at 0. The first inactive copy
    /// is returned still inactive.
    /// </summary>
    public GameObject GetPooledObject()
    {

        for (int i = 0; i < pooledAmount; i++)
        {
            index++;
            if (index == pooledAmount)
            {
                index = 0;
            }

            if (pooledObjects == null)
            {
                print("Pooled Object List is Null");
                return null;
            }

            if (pooledObjects[index] == null)
            {
                print("Pooled Object Item is Null");
                return null;
            }

            if (!pooledObjects[index].activeInHierarchy)
            {
                return pooledObjects[index];
            }
        }

        // If every copy is active, one more copy is created and named with the old count.
        // pooledAmount then increases, so later scans include the new copy.
        GameObject temp = Instantiate(pooledObject, gameObject.transform);
        temp.name = pooledObjectName + " - " + pooledAmount;
        temp.SetActive(false);
        pooledAmount++;

        pooledObjects.Add(temp);

        return temp;
    }

    /// <summary>
    /// Same as GetPooledObject, but the object is activated before it is returned.
    /// </summary>
    internal GameObject GetActivePooledObject()
    {
        GameObject temp = GetPooledObject();

        temp.SetActive(true);
        return temp;
    }
}
