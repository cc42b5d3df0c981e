/*
 * Controls one follower of a ParentController. It takes the parent's layer, colour and a follow
 * point, plays a running animation, collects eggs for the parent, and checks for nearby stronger
 * groups that take it over. SetParentSpawner must run before CollideWithEgg or
 * CheckPlayerCollision, since they read parent and layerMask. The collider starts disabled and is
 * enabled half a second after each activation. While it is off, CheckPlayerCollision only counts
 * down its timer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ChildController : MonoBehaviour
{
    internal ParentController parent;
    private Transform parentRotation;
    public LayerMask layerMask;
    public float rayLength;
    internal Rigidbody rigidBody;
    internal SphereCollider col;
    internal Vector3 moveToDir;
    float collisionTimerDelay = 0.3f;
    internal bool isDead;
    internal bool canMove;
    internal Transform followPoint;
    internal Transform myTransform;
    Transform[] allChildTransforms;
    ParticleSystem[] allPs;
    internal FSG.MeshAnimator.MeshAnimator meshAnimator;
    float checkPlayerCollisionTimer;
    Collider[] cols;
    private void Awake()
    {
        rigidBody = GetComponent<Rigidbody>();
        col = GetComponent<SphereCollider>();
        if (col != null)
        {
            col.enabled = false;
        }
        allChildTransforms = GetComponentsInChildren<Transform>(true);
        allPs = GetComponentsInChildren<ParticleSystem>(true);
        meshAnimator = GetComponentInChildren<FSG.MeshAnimator.MeshAnimator>();
        myTransform = transform;
        // With a buffer of four, at most four overlaps are looked at per check.
        cols = new Collider[4];
    }

    IEnumerator EnableCollider()
    {
        // Until this runs, the child can't be caught by CheckPlayerCollision.
        yield return new WaitForSeconds(0.5f);
        isDead = false;
        if (col != null)
        {
            col.enabled = true;
        }
    }
    void OnEnable()
    {
        StartCoroutine(EnableCollider());
    }
    internal void SetParentSpawner(ParentController parent)
    {
        this.parent = parent;
        for (int i = 0; i < allChildTransforms.Length; i++)
        {
            allChildTransforms[i].gameObject.layer = parent.gameObject.layer;
        }
        // For example, a parent on layer Enemy1 with health 5 gives the name "Enemy1 Child 5".
        gameObject.name = LayerMask.LayerToName(parent.gameObject.layer) + " Child " + parent.curHealth;
        parentRotation = parent.myTransform.GetChild(0);
        for (int i = 0; i < allPs.Length; i++)
        {
            ParticleSystem.MainModule main = allPs[i].main;
            main.startColor = parent.skin.color;
        }
        // Random.Range with int bounds leaves out the upper bound, so only follow point 0 or 1 is
        // picked.
        followPoint = parent.followPoints[Random.Range(0, 2)];
        // The direction to the chosen point, scaled by the parent's child speed, is worked out
        // once here.
        moveToDir = LevelManager.CustomNormalize(followPoint.position - myTransform.position) * parent.childMovementSpeed;
        if(parent.canMoveChildren)
        StartCoroutine(DelayedMeshAnimationPlay());
        // Starts from the parent's mask and removes the child's own layer, Obstacles and Egg. The
        // overlap then finds only objects on the other layers in that mask.
        layerMask = parent.layerMask & ~(1 << gameObject.layer) & ~(1 << LayerMask.NameToLayer("Obstacles")) & ~(1 << LayerMask.NameToLayer("Egg"));
    }
    IEnumerator DelayedMeshAnimationPlay()
    {
        yield return new WaitForSeconds(0.05f);
        meshAnimator.Play("Running");
    }

    internal void CollideWithEgg(Egg egg)
    {
        // isCollected stops one egg from counting twice if two collectors reach it in the same
        // check pass.
        if (egg.isCollected)
        {
            return;
        }
        egg.isCollected = true;
        if (egg.isGoldenEgg)
        {
            // A golden egg adds ten children at once, while a normal egg adds one at the egg's
            // position.
            parent.SpawnChildren(10);
            if (parent.isPlayer)
            {
                LevelManager.Instance.BabiesCollectedEffect(egg.myTransform.position, AudioManager.Instance.goldenEggCollected);
            }
        }
        else
        {
            parent.SpawnChild(egg.myTransform.position);
            if (parent.isPlayer)
            {
                LevelManager.Instance.BabyCollectedEffect(egg.myTransform.position, AudioManager.Instance.eggCollected);
            }
        }
        egg.gameObject.SetActive(false);
    }
    internal void CheckPlayerCollision(float deltaTime)
    {
        // Checks run at most every 0.3 seconds, and between checks the timer only counts down.
        if (col.enabled && checkPlayerCollisionTimer <= 0)
        {
            checkPlayerCollisionTimer = collisionTimerDelay;
            int hitCount = Physics.OverlapSphereNonAlloc(myTransform.position,0.2f,cols,layerMask);
            for (int i = 0; i < hitCount; i++)
            {
                ParentController pc = cols[i].gameObject.GetComponent<ParentController>();
                if (pc != null)
                {

                    // Only strictly greater health takes the child; equal health does not. The
                    // first such hit ends the check.
                    if (pc.curHealth > parent.curHealth)
                    {
                        parent.RemoveChild(this, pc);
                        return;
                    }
                }
                else
                {
                    ChildController cc = cols[i].gameObject.GetComponent<ChildController>();
                    if (cc != null && cc.parent.curHealth > parent.curHealth)
                    {
                        parent.RemoveChild(this, cc.parent);
                        return;
                    }
                }
            }
        }
        else
        {
            checkPlayerCollisionTimer -= deltaTime;
        }
    }
}
