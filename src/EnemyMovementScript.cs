/*
 * Steers an NPC on the ground plane. A repeating coroutine picks a direction vector dir, Update
 * turns the model toward it, and FixedUpdate pushes the Rigidbody along it. Each check first looks
 * for another agent within checkRadius and then flees, chases or wanders by comparing health. Only
 * when no agent is found does it look for eggs, preferring golden ones and then nearer ones.
 * StartMovement relies on Start having set parent, and it scales radius, speed and steering angles
 * by difficulty; StopMovement stops the coroutine and zeroes dir.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Updates the enemy model direction & movement direction di NPC Mermaids
/// </summary>
public class EnemyMovementScript : MonoBehaviour
{ 
    #region add help make ai "crazy"
    public LayerMask layerMask;
    public float checkRadius;
    private float sqrCheckRadius;
    public float checkDelay;
    #endregion
    #region WORKING AI BUT SLOW
    public float movementSpeed = 7f;
    public float rotationSpeed = 5f;
    private float chaseMinAngle = 65f;
    private float chaseMaxAngle =  -65f;
    private float fleeMinAngle = 45f;
    private float fleeMaxAngle = -45f;
    #endregion


    private Transform playerModel;
    private ParentController parent;
    private List<ParentController> otherParentsCloseBy;
    private Egg egg;

    private Rigidbody enemyRigidbody;
    [SerializeField] private Vector3 dir;
    [SerializeField] private Vector3 newPos;

    private bool allowWander;
    private Coroutine checkNearByAgentRoutine;
    private ParentController parentController;

    private Collider[] otherEnemyCols;
    private Collider[] eggCols;
    private Transform myTransform;
    
    private void Awake()
    {
        enemyRigidbody = GetComponent<Rigidbody>();
        parentController = GetComponent<ParentController>();
        dir = Vector3.zero;
        otherEnemyCols = new Collider[10];
        eggCols = new Collider[5];
        myTransform = transform;
        // The squared radius lets the distance tests compare SqrMagnitude without a square root;
        // StartMovement recomputes it after it grows checkRadius.
        sqrCheckRadius = checkRadius * checkRadius;
    }
    private void Start()
    {
        parent = GetComponent<ParentController>();
        // Clears this object's own layer and the Obstacles and Egg layers from the parent's mask,
        // so the agent overlap query skips colliders on those layers.
        layerMask = parent.layerMask & ~(1 << gameObject.layer) & ~(1 << LayerMask.NameToLayer("Obstacles")) & ~(1 << LayerMask.NameToLayer("Egg"));
        
        playerModel = GetComponent<ParentController>().rotationTransform;
    }

    /// <summary>
    /// Enables ai components.
    /// </summary>
    internal void StartMovement()
    {
        // Difficulty adds a random bonus drawn from 0 up to the difficulty value: at difficulty
        // 0.5, up to 2.5 extra radius here and, in a separate draw, up to 2.5 extra speed below.
        checkRadius += 5 * UnityEngine.Random.Range(0f, LevelManager.Instance.difficulty) ;
        sqrCheckRadius = checkRadius * checkRadius;
        movementSpeed += 5f *  UnityEngine.Random.Range(0f, LevelManager.Instance.difficulty);
        parent.childMovementSpeed = movementSpeed;
        // Multiplying by 1 - difficulty narrows the random steering spread: at difficulty 0.5 the
        // chase bounds become ±32.5 degrees and the flee bounds ±22.5 degrees.
        chaseMaxAngle *= 1 - LevelManager.Instance.difficulty;
        chaseMinAngle *= 1 - LevelManager.Instance.difficulty;
        fleeMinAngle *= 1-LevelManager.Instance.difficulty;
        fleeMaxAngle *= 1-LevelManager.Instance.difficulty;

        otherParentsCloseBy = new List<ParentController>();
        // Starts with a push along world +X at full speed, since the first check only runs after
        // checkDelay.
        dir = Vector3.right * movementSpeed;
        checkNearByAgentRoutine = StartCoroutine(CheckNearByAgent());
        egg = null;
        allowWander = true;
        parent.StartMovement();
    }


    internal void StopMovement()
    {
        if (checkNearByAgentRoutine != null)
        {
            StopCoroutine(checkNearByAgentRoutine);
        }
        // A zero dir removes the FixedUpdate force and also skips the rotation in Update.
        dir = Vector3.zero;
        parent.StopMovement();
    }

    private void Update()
    {
        //rotation part
        if (dir != Vector3.zero)
        {
            // LookRotation needs a non-zero vector, hence the guard; Slerp by rotationSpeed *
            // deltaTime eases toward the heading rather than snapping to it.
            Quaternion qDir = Quaternion.LookRotation(dir);
            playerModel.rotation = Quaternion.Slerp(playerModel.rotation, qDir, rotationSpeed * Time.deltaTime);

        }
    }

    /// <summary>
    /// Acceleration mode ignores mass, so velocity grows by |dir|, which equals movementSpeed,
    /// units per second every second.
    /// </summary>
    private void FixedUpdate()
    {
        //movement part
        enemyRigidbody.AddForce(dir, ForceMode.Acceleration);
    }

    private IEnumerator CheckNearByAgent()
    {
        // The wait is built once from checkDelay, so later changes to checkDelay do not affect a
        // loop already running.
        WaitForSeconds delay = new WaitForSeconds(checkDelay);

        while (true)
        {
            yield return delay;
            int number = 0;
            // If the first entry of LevelManager's parents is within radius, PlayerMovement's
            // sphere collider becomes the only candidate and the overlap query is skipped.
            if (Vector3.SqrMagnitude(myTransform.position - LevelManager.Instance.parents[0].myTransform.position) < sqrCheckRadius)
            {
                number = 1;
                otherEnemyCols[0] = PlayerMovement.Instance.sphereCol;
            }

            if (number == 0)
            {
                // The buffer has 10 slots, so at most 10 colliders are examined per check.
                number = Physics.OverlapSphereNonAlloc(myTransform.position, checkRadius, otherEnemyCols, layerMask);
            }

            if (number > 0)
            {
                ParentController nearestAgent = null;
                // Takes the first collider whose rigidbody carries a ParentController, or else a
                // ChildController with a parent set, so a child stands for its parent.
                for (int i = 0; i < number; i++)
                {

                    if (otherEnemyCols[i].attachedRigidbody != null)
                    {
                        nearestAgent = otherEnemyCols[i].attachedRigidbody.GetComponent<ParentController>();

                        if (nearestAgent != null)
                        {
                            break;
                        }
                        else
                        {
                            nearestAgent = otherEnemyCols[i].attachedRigidbody.GetComponent<ChildController>().parent;

                            if (nearestAgent != null)
                            {
                                break;
                            }
                        }
                    }
                }

                if (nearestAgent == null)
                {
                    Wander();
                }
                else
                {
                    // Weaker than the found agent flees, stronger chases, and equal health
                    // wanders.
                    if (parent.curHealth < nearestAgent.curHealth)
                    {
                        Flee(nearestAgent.myTransform.position);
                    }
                    else if (parent.curHealth > nearestAgent.curHealth)
                    {
                        Chase(nearestAgent.myTransform.position, false);
                    }
                    else
                    {
                        Wander();
                    }

                }                
            }
            else
            {
                if (egg != null)
                {
                    // A remembered egg is dropped once it is deactivated or at or beyond
                    // checkRadius.
                    if (!egg.gameObject.activeInHierarchy || 
                        Vector3.SqrMagnitude(myTransform.position - egg.myTransform.position) >= checkRadius * checkRadius)
                    {
                        egg = null;
                    }
                    
                }
                //look for eggs. priority: golden eggs, then closer distance
                number = Physics.OverlapSphereNonAlloc(myTransform.position, checkRadius, eggCols, LayerMask.GetMask("Egg"), QueryTriggerInteraction.Collide);
                // Queries up to 5 eggs, triggers included; with none found the agent wanders, and
                // if eggs are found but none qualifies, dir keeps its last value.
                if (number > 0)
                {
                    for (int i = 0; i < number; i++)
                    {
                        Egg tempEgg = eggCols[i].attachedRigidbody.GetComponent<Egg>();
                        if (tempEgg == null) continue;
                         Vector3 dist = myTransform.position - tempEgg.myTransform.position;
                        // An egg qualifies only if a ray from it back to this agent, as long as
                        // the gap, hits no obstacle.
                        if (!Physics.Raycast(tempEgg.myTransform.position, dist, dist.magnitude, 1 << LayerMask.NameToLayer("Obstacles")))
                        {
                            if (egg == null || !egg.gameObject.activeInHierarchy)
                            {
                                egg = tempEgg;
                            }
                            else
                            {
                                // A golden egg outranks a plain one, otherwise the nearer egg
                                // wins: a current plain egg at distance 4 yields to a golden
                                // candidate at 9, while a current golden egg never yields to a
                                // plain one.
                                if (!egg.isGoldenEgg ||
                                        (egg.isGoldenEgg && tempEgg.isGoldenEgg))
                                {
                                    if (Vector3.SqrMagnitude(myTransform.position - tempEgg.myTransform.position) < Vector3.SqrMagnitude(myTransform.position - egg.myTransform.position))
                                    {
                                        egg = tempEgg;                                        
                                    }
                                }
                                else if (tempEgg.isGoldenEgg)
                                {
                                    egg = tempEgg;
                                }
                            }
                        }
                    }

                    if (egg != null)
                    {
                        if (egg.gameObject.activeInHierarchy)
                        {
                            // Eggs are chased in a straight line, with no random angle and no
                            // obstacle steering.
                            Chase(egg.myTransform.position, true);
                        }
                    }
                }
                else
                {
                    Wander();
                }
                
            }
        }
    }

    /// <summary>
    /// Heads directly away from the threat, adds a random yaw between the flee bounds, then steers
    /// around obstacles within 2 units.
    /// </summary>
    private void Flee(Vector3 fleeFromPos)
    {
        //flee at random direction
        Vector3 direction = (myTransform.position - fleeFromPos);
        dir = LevelManager.CustomNormalize(direction) * movementSpeed;
        dir.y = 0f;
        dir = Quaternion.Euler(0, UnityEngine.Random.Range(fleeMinAngle, fleeMaxAngle), 0) * dir;
        int count = 1;        
        int offsetAngle = 10;

        // The sweep alternates sides: from heading d it tries d-10, then d+10, then d-20, then
        // d+20, and so on, stopping at the first clear 2-unit ray.
        while(Physics.Raycast(myTransform.position, dir, 2f, 1 << LayerMask.NameToLayer("Obstacles")))
        {
            dir = Quaternion.Euler(0, -(count++ * offsetAngle), 0) * dir;
            if (Physics.Raycast(myTransform.position, dir, 2f, 1 << LayerMask.NameToLayer("Obstacles")))
            {
                dir = Quaternion.Euler(0, count++ * offsetAngle, 0) * dir;
            }
        }

        Debug.DrawRay(myTransform.position, dir * 2f, Color.yellow, 1f);
    }

    /// <summary>
    /// Aims at the target on the flat plane; for agents it adds a random yaw within the chase
    /// bounds and the same alternating 10-degree obstacle sweep as Flee.
    /// </summary>
    private void Chase(Vector3 chasePos, bool chaseEgg)
    {
        dir = LevelManager.CustomNormalize(chasePos - myTransform.position) * movementSpeed;
        dir.y = 0f;
        if (!chaseEgg)
        {
            //chase at random direction
            dir = Quaternion.Euler(0, UnityEngine.Random.Range(chaseMinAngle, chaseMaxAngle), 0) * dir;

            Debug.DrawLine(dir, myTransform.position, Color.magenta, 1f);

            int count = 1;           
            int offsetAngle = 10;

            while (Physics.Raycast(myTransform.position, dir, 2f, 1 << LayerMask.NameToLayer("Obstacles")))
            {
                dir = Quaternion.Euler(0, -(count++ * offsetAngle), 0) * dir;
                if (Physics.Raycast(myTransform.position, dir, 2f, 1 << LayerMask.NameToLayer("Obstacles")))
                {
                    dir = Quaternion.Euler(0, count++ * offsetAngle, 0) * dir;
                }
            }
        }
        Debug.DrawLine(dir, myTransform.position, Color.red, 1f);


    }

    private void Wander()
    {        
        if (allowWander)
        {
            // Keeps the current heading unless an obstacle is within 5 units; otherwise it tries a
            // random flat direction, then turns -90 degrees, then 180 degrees if each is blocked.
            if (Physics.Raycast(myTransform.position, dir, 5f, 1 << LayerMask.NameToLayer("Obstacles")))
            {
                Vector3 temp = UnityEngine.Random.insideUnitCircle;
                // insideUnitCircle fills x and y; copying y into z moves it onto the ground plane,
                // and y is cleared after normalizing.
                temp.z = temp.y;
                dir = LevelManager.CustomNormalize(temp) * movementSpeed;
                dir.y = 0f;
                if (Physics.Raycast(myTransform.position, dir, 5f, 1 << LayerMask.NameToLayer("Obstacles")))
                {
                    dir = Quaternion.Euler(0, -90, 0) * dir;
                    if (Physics.Raycast(myTransform.position, dir, 5f, 1 << LayerMask.NameToLayer("Obstacles")))
                    {
                        dir = Quaternion.Euler(0, 180, 0) * dir;
                    }
                }
            }
            Debug.DrawRay(myTransform.position, dir, Color.white, 1f);
            // The toggle means only every other Wander call can change course, while the alternate
            // call just re-arms it.
            allowWander = false;
        }
        else
        {
            allowWander = true;
        }
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;

        // Four rays of length checkRadius along the local axes show the detection range in the
        // editor.
        Gizmos.DrawRay(transform.position, transform.forward * checkRadius);
        Gizmos.DrawRay(transform.position, transform.right * checkRadius);
        Gizmos.DrawRay(transform.position, -transform.right * checkRadius);
        Gizmos.DrawRay(transform.position, -transform.forward * checkRadius);
    }
}
