/*
 * An egg that drifts, turns away from obstacles, and on a timer checks for a nearby player or
 * enemy group to collect it. EggSpawner drives it each frame: it calls Wander and
 * CheckPlayerCollision and moves the egg by dir. OnEnable resets its state for reuse from a pool,
 * and OnDisable takes it out of the spawner's list.
 */
using System.Collections.Generic;
using UnityEngine;

public class Egg : MonoBehaviour
{
    public float checkDelay = 5f;
    public float movementSpeed = 3;
    public float collisionDistance = 3f;
    public bool isGoldenEgg;
    internal bool isCollected;
    float collisionTimerDelay = 0.2f;
    float wanderTimer;
    float checkPlayerCollisionTimer;
    public Transform rotationBody;
    internal Vector3 dir;
    internal Transform myTransform;
    internal Rigidbody rigidBody;
    LayerMask layerMask;
    Collider[] cols;

    void Awake()
    {
        myTransform = transform;
        rigidBody = GetComponent<Rigidbody>();
        layerMask = LayerMask.GetMask("Player", "Enemy1", "Enemy2", "Enemy3", "Enemy4", "Enemy5","Enemy6","Enemy7");
        // Only the first overlap is kept, so one collector is chosen per check.
        cols = new Collider[1];
    }

    void OnEnable()
    {
        isCollected = false;
        wanderTimer = 0;
        // The first check waits 0.6 seconds after the egg appears.
        checkPlayerCollisionTimer = collisionTimerDelay * 3;
        dir = Random.insideUnitCircle.normalized;
        dir.y = 0;
        dir *= movementSpeed;
        // A deltaTime of zero makes Wander pick a new heading at once, with no obstacle check
        // first.
        Wander(0);
    }



    internal void CheckPlayerCollision(float deltaTime)
    {
        if (checkPlayerCollisionTimer <= 0)
        {
            checkPlayerCollisionTimer = collisionTimerDelay;

            if (Physics.OverlapSphereNonAlloc(myTransform.position,collisionDistance,cols,layerMask) > 0)
            {
                ParentController pc = cols[0].GetComponent<ParentController>();
                if (pc != null)
                {
                    pc.CollideWithEgg(this);
                }
                else
                {
                    if (cols[0].GetComponent<ChildController>() != null)
                    {
                        cols[0].GetComponent<ChildController>().CollideWithEgg(this);
                    }
                    else
                    {
                        print(cols[0].transform.name);
                        Debug.Break();
                    }
                }

            }
        }
        else
        {
            checkPlayerCollisionTimer -= deltaTime;
        }
    }

    internal void Wander(float deltaTime)
    {
        if (wanderTimer <= 0)
        {

            // wander
            if (deltaTime == 0 || Physics.Raycast(myTransform.position, dir, 3f, 1 << LayerMask.NameToLayer("Obstacles")))
            {
                // Turns by a random multiple of 10 degrees from 10 to 350, since the int range
                // leaves out 36. For example, 3 gives a turn of -30 degrees about y.
                Vector3 tempDir = Quaternion.Euler(0, -10 * Random.Range(1, 36), 0) * dir;
                tempDir = LevelManager.CustomNormalize(tempDir);
                tempDir.y = 0;
                if (Physics.Raycast(myTransform.position, tempDir, 3, 1 << LayerMask.NameToLayer("Obstacles")))
                {
                    // If the new heading is also blocked, WanderAgain keeps turning 10 degrees at
                    // a time until it finds a clear one.
                    WanderAgain(tempDir, deltaTime, 1);
                }
                else
                {
                    dir = tempDir * movementSpeed;
                    rotationBody.LookAt(tempDir + rotationBody.position);
                }
            }
            // The heading is looked at again only every checkDelay seconds, 5 by default.
            wanderTimer = checkDelay;
        }
        else
        {
            wanderTimer -= deltaTime;
        }
    }

    private void WanderAgain(Vector3 prevDir, float deltaTime, int counter)
    {
        // At counter 36, after 35 blocked 10-degree steps, it stops searching and reverses the
        // current dir.
        if (counter == 36)
        {
            prevDir = Quaternion.Euler(0, 180, 0) * dir;
        }
        else
        {
            prevDir = Quaternion.Euler(0, -10, 0) * prevDir;
            if (Physics.Raycast(myTransform.position, prevDir, 3, 1 << LayerMask.NameToLayer("Obstacles")))
            {
                WanderAgain(prevDir, deltaTime, counter + 1);
                return;
            }
        }
        dir = LevelManager.CustomNormalize(prevDir) * movementSpeed;
        rotationBody.LookAt(prevDir + rotationBody.position);
        wanderTimer = checkDelay;
    }
    private void OnDisable()
    {
        // Skipped when the spawner or its list is not there.
        if (EggSpawner.Instance != null && EggSpawner.Instance.spawnedEggs != null)
        {
            EggSpawner.Instance.spawnedEggs.Remove(this);
        }
    }
}
