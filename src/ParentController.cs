/*
 * Runs one parent character, player or AI, and the flock of pooled children that trails it. Health
 * counts the parent plus its children: it starts at 1, each spawned child adds one, and each lost
 * child normally takes one away. Update steers the children toward their follow points, drops
 * stragglers and checks collisions on timers, and FixedUpdate applies the steering forces.
 * Children pass between parents through RemoveChild and SpawnChild, eggs add children, and power
 * pickups boost speed or block losses for a timed period. A parent with no children left dies when
 * it touches a bigger flock.
 */
using System.Collections;
using System.Collections.Generic;
using FSG.MeshAnimator;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ParentController : MonoBehaviour, System.IComparable<ParentController>
{
    public PoolerScript babySkinPooler;
    public GameObject parentSkinGo;
    public int startingNumOfChildren;
    public Transform spawnPoint;
    public Transform rotationTransform;
    public Transform[] followPoints;

    public bool isPlayer;

    public int curHealth;

    /// <summary>
    /// InitValues, SetSkin and every health change write to this, so it must be assigned before any
    /// of them run.
    /// </summary>
    internal PlayerIndicatorInfo indicatorInfo;

    public LayerMask layerMask;

    public float childMovementSpeed;
    /// <summary>
    /// This is the base squared distance beyond which a slow child is dropped. Update adds a
    /// quarter of the child count to it.
    /// </summary>
    public float loseChildSqrMangnitude;

    public Transform onScreenIndicatorPos;

    public GameObject conch;

    internal bool canMoveChildren;

    internal PlayerNameAndIcon nameAndIcon;

    internal int parentIndex;

    internal int rank;

    internal int survivalTime;

    internal RankingInfo rankingInfo;

    internal Skin skin;
    internal bool canLoseChild = true;

    internal bool isOnTurbo;
    internal bool isShieldOn;

    [SerializeField] private float movementSpeedMultiplier;

    internal List<ChildController> childrenList;

    internal Transform myTransform;

    MeshAnimator meshAnimator;

    /// <summary>
    /// The collision overlap runs every 0.3 seconds into the four-slot buffer cols, so each check
    /// sees at most four nearby colliders.
    /// </summary>
    private float collisionTimerDelay = 0.3f;
    private float checkPlayerCollisionTimer;
    Collider[] cols;

    /// <summary>
    /// The straggler check runs every 4 seconds.
    /// </summary>
    private float checkDistanceTimerDelay = 4f;
    private float checkDistanceTimer;

    private float movementTimer;
    private float rotationTimer;

    private Vector3 offset;
    private Vector3 moveTo;

    private void Awake()
    {
        childrenList = new List<ChildController>();

        // A value of -1 marks a parent that is still alive. CheckPlayerCollision sets the real
        // value on death, and CompareTo uses it as the tie-breaker.
        survivalTime = -1;
        movementSpeedMultiplier = 1f;

        myTransform = transform;

        cols = new Collider[4];
    }

    internal void InitValues(PlayerNameAndIcon nameAndIcon)
    {
        this.nameAndIcon = nameAndIcon;
        indicatorInfo.onScreenPlayerNameText.text = nameAndIcon.name;
    }

    WaitForSeconds waitSecondsBetweenChildLoss;
    private int loseChildCount;
    private int childIndex;

    /// <summary>
    /// Waits 0.2 seconds before resetting health to 1 and spawning, so any children added earlier
    /// are no longer counted in curHealth.
    /// </summary>
    private IEnumerator Start()
    {
        waitSecondsBetweenChildLoss = new WaitForSeconds(LevelManager.Instance.timeBetweenChildLoss);
        yield return new WaitForSeconds(0.2f);

        curHealth = 1;

        if (isPlayer == false)
        {
            // Only AI parents get a random change to the level's starting count. Example: with
            // difficulty 1 and a roll of 0.5, the offset is 20 × 0.5 = 10. A roll of -0.6 gives
            // -12, and a total below zero is clamped to 0.
            int offset = (int)(20f * Random.Range(-0.6f, 0.6f * LevelManager.Instance.difficulty));
            startingNumOfChildren = LevelManager.Instance.startingBabies + offset;
            if (startingNumOfChildren < 0)
            {
                startingNumOfChildren = 0;
            }
        }

        SpawnChildren(startingNumOfChildren);

    }

    /// <summary>
    /// Swaps the parent model and the child pooler for the new skin's ones, then recolours every
    /// indicator element and the ranking row.
    /// </summary>
    internal void SetSkin(Skin skin)
    {
        this.skin = skin;
        skin.parentIndex = parentIndex;
        SkinsManager.Instance.usedSkins.Add(skin);
        Destroy(parentSkinGo);
        parentSkinGo = Instantiate(skin.parentSkin, rotationTransform);
        parentSkinGo.SetActive(true);
        babySkinPooler = skin.babyPooler;

        // If the flock already exists, its children came from the old skin's pooler, so they are
        // deactivated and respawned from the new pooler. The new count gains 10 extra children
        // when startWithSpeed is set.
        if (curHealth > 1)
        {
            while (childrenList.Count > 0)
            {
                childrenList[0].gameObject.SetActive(false);
                childrenList.RemoveAt(0);
            }

            curHealth = 1;
            SpawnChildren(startingNumOfChildren + (LevelManager.Instance.startWithSpeed ? 10 : 0));
        }

        indicatorInfo.onScreenHealthBG.color = indicatorInfo.onScreenMarker.color = indicatorInfo.onScreenPlayerNameText.color = indicatorInfo.offScreenMarker.color = indicatorInfo.offScreenHealthBG.color = skin.color;
        indicatorInfo.onScreenPlayerHealthText.color = indicatorInfo.offScreenPlayerHealthText.color = skin.textColor;

        if (rankingInfo != null)
        {
            rankingInfo.UpdateColor(skin.color);
        }

        // Puts the parent and its children into the Idle animation until StartMovement is called.
        StopMovement();
    }

    internal void SpawnChildren(int num)
    {
        StartCoroutine(SpawnChildrenRoutine(num));
    }

    /// <summary>
    /// Yields after the first child and then after every 50th. Example: 120 children spawn as 1,
    /// then 50, then 50, then 19 across four frames.
    /// </summary>
    IEnumerator SpawnChildrenRoutine(int num)
    {
        int i = 0;
        while (i < num)
        {
            SpawnChild();
            if (i % 50 == 0)
            {
                yield return null;
            }
            i++;
        }
    }

    /// <summary>
    /// Pulls an active child from the current skin's pooler and places it on the ground plane (y =
    /// 0). It links the child to this parent and adds one to health, then refreshes both health
    /// labels, the camera health for the player, and the ranking.
    /// </summary>
    internal void SpawnChild(Vector3 spawnPos)
    {
        GameObject childGo = babySkinPooler.GetActivePooledObject();
        spawnPos.y = 0f;
        childGo.transform.position = spawnPos;
        ChildController child = childGo.GetComponent<ChildController>();
        child.SetParentSpawner(this);
        childrenList.Add(child);
        curHealth++;
        indicatorInfo.offScreenPlayerHealthText.text = indicatorInfo.onScreenPlayerHealthText.text = curHealth.ToString();

        child.rigidBody.MoveRotation(rotationTransform.rotation);

        if (isPlayer)
        {
            CameraFollow.Instance.SetHealth(curHealth);
        }

        LevelManager.Instance.SetRanking();
    }

    internal void SpawnChild()
    {
        // The jitter stays within a third of a unit around the spawn point, so a batch of children
        // does not stack on one spot.
        SpawnChild(spawnPoint.position + Random.insideUnitSphere / 3f);
    }

    /// <summary>
    /// Drops a straggler from the flock. The child is marked dead and its collider disabled first,
    /// so a second call for the same child returns early.
    /// </summary>
    internal void ConvertChildToNeutral(ChildController child)
    {
        if (LevelManager.Instance.gameRunning == false)
        {
            return;
        }

        if (child.isDead)
        {
            return;
        }

        child.col.enabled = false;
        child.isDead = true;

        // At health 1 or less, the child is removed and deactivated, but health is not reduced and
        // no egg is dropped.
        if (curHealth <= 1)
        {
            childrenList.Remove(child);
            child.gameObject.SetActive(false);
            child = null;
            return;
        }

        curHealth--;
        indicatorInfo.offScreenPlayerHealthText.text = indicatorInfo.onScreenPlayerHealthText.text = curHealth.ToString();

        childrenList.Remove(child);

        // The lost child leaves a normal egg where it stood, which any parent can collect through
        // CollideWithEgg.
        EggSpawner.Instance.SpawnNormalEgg(child.transform.position);
        child.gameObject.SetActive(false);
        child = null;
    }

    /// <summary>
    /// Hands a child over to otherParent. The call is ignored while the game is stopped, while this
    /// parent's shield is on, or if the child is already dead.
    /// </summary>
    internal void RemoveChild(ChildController child, ParentController otherParent)
    {
        if (LevelManager.Instance.gameRunning == false)
        {
            return;
        }

        if (isShieldOn)
        {
            return;
        }

        if (child.isDead)
        {
            return;
        }

        child.col.enabled = false;
        child.isDead = true;

        if (curHealth <= 1)
        {
            childrenList.Remove(child);
            child.gameObject.SetActive(false);
            child = null;
            return;
        }

        if (otherParent.isPlayer)
        {
            LevelManager.Instance.BabyCollectedEffect(child.myTransform.position, AudioManager.Instance.babyCollected);
        }

        if (isPlayer)
        {
            LevelManager.Instance.BabyLostEffect();
            // Passes curHealth - 1 because the actual decrement happens a few lines below.
            CameraFollow.Instance.SetHealth(curHealth - 1);
        }

        // The new child appears at the lost child's position before that child is deactivated, so
        // the transfer looks seamless.
        otherParent.SpawnChild(child.myTransform.position);


        curHealth--;
        indicatorInfo.offScreenPlayerHealthText.text = indicatorInfo.onScreenPlayerHealthText.text = curHealth.ToString();

        childrenList.Remove(child);
        child.gameObject.SetActive(false);
        child = null;
    }

    /// <summary>
    /// Blocks child loss for timeBetweenChildLoss seconds using the wait created in Start, then
    /// counts one more loss window.
    /// </summary>
    IEnumerator StartTimeBetweenChildLossTimer()
    {
        canLoseChild = false;
        yield return waitSecondsBetweenChildLoss;
        loseChildCount++;
        canLoseChild = true;
    }

    /// <summary>
    /// Looks up the parent's MeshAnimator again because SetSkin may have replaced the model. It
    /// then switches the parent and every child to Running.
    /// </summary>
    internal void StartMovement()
    {
        meshAnimator = GetComponentInChildren<MeshAnimator>(true);
        if (meshAnimator != null)
        {
            meshAnimator.Play("Running");
        }

        for (int i = 0; i < childrenList.Count; i++)
        {
            childrenList[i].meshAnimator.Play("Running");
        }

        loseChildCount = 0;
    }

    internal void StopMovement()
    {
        meshAnimator = GetComponentInChildren<MeshAnimator>(true);
        if (meshAnimator != null)
        {
            meshAnimator.Play("Idle");
        }

        for (int i = 0; i < childrenList.Count; i++)
        {
            childrenList[i].meshAnimator.Play("Idle");
        }
    }

    /// <summary>
    /// Only the player collects powers. A power that is already collected, or a type that is
    /// already active, is left in the scene untouched.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.layer == LayerMask.NameToLayer("Power"))
        {
            if (isPlayer == false)
            {
                return;
            }

            Power power = other.gameObject.GetComponent<Power>();

            if (power.isCollected)
            {
                return;
            }

            if (power.isShield)
            {
                if (isShieldOn)
                {
                    return;
                }

                UseShieldPower(PowerSpawner.Instance.shieldPowerDuration);
            }

            else
            {
                if (isOnTurbo)
                {
                    return;
                }

                UseSpeedPower(PowerSpawner.Instance.nitrogenPowerDuration);
            }

            power.isCollected = true;

            other.gameObject.SetActive(false);

        }
    }


    /// <summary>
    /// Turns on the shield, which makes RemoveChild ignore all calls until the tween in ShowPowerUI
    /// completes.
    /// </summary>
    internal void UseShieldPower(int powerDuration)
    {
        if (isShieldOn)
        {
            return;
        }

        AudioManager.Instance.PlaySound(AudioManager.Instance.shieldCollected, 1f, false);

        var powerUiGo = UiManager.Instance.shieldPowerGo;
        var powerDurationImage = UiManager.Instance.shieldDurationImage;
        // The duration passed in is replaced by the spawner's shield duration.
        powerDuration = PowerSpawner.Instance.shieldPowerDuration;

        isShieldOn = true;
        PowerSpawner.Instance.shieldEffect.SetActive(true);
        System.Action onPowerCompletion = () =>
        {
            isShieldOn = false;
            PowerSpawner.Instance.shieldEffect.SetActive(false);
        };

        ShowPowerUI(powerUiGo, powerDurationImage, powerDuration, onPowerCompletion);
    }

    /// <summary>
    /// Multiplies the player's speed, joystick vector, child speed and animation speed by
    /// playerSpeedMultiplier, and the completion action divides them back. Example: with a
    /// multiplier of 2, a movementSpeed of 5 becomes 10 and later returns to 5.
    /// </summary>
    internal void UseSpeedPower(int powerDuration)
    {
        if (isOnTurbo)
        {
            return;
        }

        foreach (var child in childrenList)
        {
            child.meshAnimator.speed = PowerSpawner.Instance.playerSpeedMultiplier;
        }

        if (meshAnimator != null)
        {
            meshAnimator.speed = PowerSpawner.Instance.playerSpeedMultiplier;
        }

        AudioManager.Instance.PlaySound(AudioManager.Instance.turboCollected, 1f, false);

        var powerUiGo = UiManager.Instance.nitrogenPowerGo;
        var powerDurationImage = UiManager.Instance.nitrogenDurationImage;

        PlayerMovement.Instance.movementSpeed *= PowerSpawner.Instance.playerSpeedMultiplier;
        PlayerMovement.Instance.joystickDir *= PowerSpawner.Instance.playerSpeedMultiplier;
        childMovementSpeed *= PowerSpawner.Instance.playerSpeedMultiplier;

        isOnTurbo = true;
        System.Action onPowerCompletion = () =>
        {
            isOnTurbo = false;
            PlayerMovement.Instance.movementSpeed /= PowerSpawner.Instance.playerSpeedMultiplier;
            PlayerMovement.Instance.joystickDir /= PowerSpawner.Instance.playerSpeedMultiplier;

            foreach (var child in childrenList)
            {
                child.meshAnimator.speed = 1f;
            }

            if (meshAnimator != null)
            {
                meshAnimator.speed = 1f;
            }

            childMovementSpeed /= PowerSpawner.Instance.playerSpeedMultiplier;
        };

        ShowPowerUI(powerUiGo, powerDurationImage, powerDuration, onPowerCompletion);
    }

    /// <summary>
    /// Shows the power's UI and tweens its fill from 1 to 0 over powerDuration seconds. It then
    /// runs the completion action and hides the UI.
    /// </summary>
    internal void ShowPowerUI(GameObject powerUiGo, Image powerDurationImage, int powerDuration, System.Action onPowerCompletion)
    {
        powerUiGo.SetActive(true);
        powerDurationImage.fillAmount = 1f;
        LeanTween.value(this.gameObject, 1f, 0f, powerDuration).setOnUpdate(
            (float val) => {
                powerDurationImage.fillAmount = val;
            }).setOnComplete(() =>
            {
                onPowerCompletion();
                powerUiGo.SetActive(false);
            });
    }


    /// <summary>
    /// Setting isCollected before spawning means a second touch on the same egg adds nothing. A
    /// golden egg gives 10 children and a normal egg gives 1.
    /// </summary>
    internal void CollideWithEgg(Egg egg)
    {
        if (egg.isCollected)
        {
            return;
        }

        egg.isCollected = true;

        if (egg.isGoldenEgg)
        {
            SpawnChildren(10);

            if (isPlayer)
            {
                LevelManager.Instance.ShowPlusTenEffect(egg.myTransform.position);
                AudioManager.Instance.PlaySound(AudioManager.Instance.goldenEggCollected, 1f, false);
                HapticFeedback.Vibrate(UIFeedbackType.ImpactLight);
            }
        }

        else
        {
            SpawnChild(egg.myTransform.position);

            if (isPlayer)
            {
                LevelManager.Instance.ShowPlusOneEffect(egg.myTransform.position);
                AudioManager.Instance.PlaySound(AudioManager.Instance.eggCollected, 1f, false);
                HapticFeedback.Vibrate(UIFeedbackType.ImpactLight);
            }
        }
        egg.gameObject.SetActive(false);
    }


    /// <summary>
    /// The three timers update different things at different rates. Child directions are recomputed
    /// every 0.5 seconds and rotations copied every 0.1 seconds, and stragglers are checked every 4
    /// seconds. Each direction is scaled by childMovementSpeed.
    /// </summary>
    private void Update()
    {
        float dT = Time.deltaTime;

        if (canMoveChildren)
        {
            if (movementTimer <= 0f)
            {
                childIndex = 0;

                while (childIndex < childrenList.Count)
                {
                    ChildController child = childrenList[childIndex];
                    child.moveToDir = LevelManager.CustomNormalize(child.followPoint.position - child.myTransform.position) * childMovementSpeed;
                    childIndex++;
                }

                movementTimer = 0.5f;
            }
            else
            {
                movementTimer -= dT;
            }

            if (rotationTimer <= 0f)
            {
                childIndex = 0;

                while (childIndex < childrenList.Count)
                {
                    ChildController child = childrenList[childIndex];
                    child.myTransform.localRotation = rotationTransform.localRotation;
                    childIndex++;
                }

                rotationTimer = 0.1f;
            }
            else
            {
                rotationTimer -= dT;
            }

            if (checkDistanceTimer <= 0f)
            {
                checkDistanceTimer = checkDistanceTimerDelay;


                childIndex = 0;
                while (childIndex < childrenList.Count)
                {
                    ChildController child = childrenList[childIndex];
                    // Count / 4 is integer division. Example: with 30 children, 7 is added to
                    // loseChildSqrMangnitude. A child farther than that squared distance and
                    // moving slower than 1 unit per second becomes neutral.
                    var sqrDiff = loseChildSqrMangnitude + childrenList.Count / 4;


                    if (sqrDiff < (transform.position - child.transform.position).sqrMagnitude)
                    {
                        if (child.rigidBody.velocity.sqrMagnitude < 1f)
                        {
                            ConvertChildToNeutral(child);
                        }
                    }

                    // ConvertChildToNeutral usually removes the child, which shifts the next child
                    // into this index. The index only advances when the same child is still there,
                    // so no child is skipped and the loop cannot stall.
                    if (childIndex < childrenList.Count && childrenList[childIndex] == child)
                        childIndex++;
                }
            }
            else
            {
                checkDistanceTimer -= dT;
            }
        }


        // While the game runs, the parent checks for collisions and so does each child, every
        // frame.
        if (LevelManager.Instance.gameRunning)
        {
            CheckPlayerCollision(dT);

            childIndex = 0;
            while(childIndex < childrenList.Count)
            {
                ChildController child = childrenList[childIndex];
                child.CheckPlayerCollision(dT);
                childIndex++;
            }
        }
    }
    /// <summary>
    /// Adds each child's cached direction as acceleration on every physics step, so the force keeps
    /// acting between the 0.5-second direction updates.
    /// </summary>
    private void FixedUpdate()
    {
        if (canMoveChildren)
        {
            childIndex = 0;
            while(childIndex < childrenList.Count)
            {
                ChildController child = childrenList[childIndex];
                child.rigidBody.AddForce(child.moveToDir, ForceMode.Acceleration);
                childIndex++;
            }
        }
    }


    /// <summary>
    /// Works out which parent owns each overlapping collider. If it hits a child, the child's
    /// parent counts.
    /// </summary>
    private void CheckPlayerCollision(float deltaTime)
    {
        if (checkPlayerCollisionTimer <= 0f)
        {
            checkPlayerCollisionTimer = collisionTimerDelay;

            int numCols = Physics.OverlapSphereNonAlloc(myTransform.position, 0.2f, cols, layerMask);
            if (numCols > 0)
            {
                
                for (int i = 0; i < numCols; i++)
                {
                    ParentController parentController = cols[i].gameObject.GetComponent<ParentController>();
                    ChildController childController = cols[i].gameObject.GetComponent<ChildController>();

                    if (childController != null)
                    {
                        parentController = childController.parent;
                    }

                    if (parentController != null)
                    {
                        // This parent dies only when it has no children left (health 1) and the
                        // other parent is bigger. Touching its own collider never triggers this
                        // because the two health values are equal.
                        if (parentController.curHealth > curHealth && curHealth == 1)
                        {
                            curHealth = 0;

                            LevelManager.Instance.SetRanking();

                            if (CameraFollow.Instance.target == myTransform)
                            {
                                CameraFollow.Instance.target = parentController.myTransform;
                            }

                            GameObject particleGo = LevelManager.Instance.parentDeathPSPooler.GetPooledObject();

                            if (particleGo != null)
                            {
                                var ps = particleGo.GetComponentsInChildren<ParticleSystem>(true);
                                for (int j = 0; j < ps.Length; j++)
                                {
                                    var psMain = ps[j].main;
                                    psMain.startColor = skin.color;
                                }

                                particleGo.transform.position = myTransform.position;
                                particleGo.SetActive(true);
                            }

                            // Survival time is the time already played, that is, the total play
                            // time minus the time remaining.
                            survivalTime = LevelManager.Instance.playTime - LevelManager.Instance.playTimeRemaining;

                            indicatorInfo.gameObject.SetActive(false);
                         
                            // The killer gains 10 children. The camera moves to the killer if it
                            // was following this parent, and the death particles take this skin's
                            // colour.
                            parentController.SpawnChildren(10);

                            if (isPlayer)
                            {
                                UiManager.Instance.PlayerDied(parentController);
                                AudioManager.Instance.PlaySound(AudioManager.Instance.youDied, 1f, false);
                                HapticFeedback.Vibrate(UIFeedbackType.ImpactHeavy);
                            }

                            if (parentController.isPlayer)
                            {
                                UiManager.Instance.ShowPlayerKilledPopup(nameAndIcon.name);

                                LevelManager.Instance.RewardShellsOnKill(myTransform.position);

                                AudioManager.Instance.PlaySound(AudioManager.Instance.killEnenmy, 1f, false);
                                HapticFeedback.Vibrate(UIFeedbackType.ImpactLight);
                            }


                            // Deactivating the parent stops its Update, and the return skips any
                            // remaining colliders.
                            gameObject.SetActive(false);

                            return;
                        }
                    }
                }
            }
        }
        else
        {
            checkPlayerCollisionTimer -= deltaTime;
        }

    }

    /// <summary>
    /// Orders parents by health first, then by survival time. Example: two dead parents both have 0
    /// health, so the one that survived longer sorts higher.
    /// </summary>
    public int CompareTo(ParentController other)
    {
        if (curHealth.CompareTo(other.curHealth) != 0)
        {
            return curHealth.CompareTo(other.curHealth);
        }
        return survivalTime.CompareTo(other.survivalTime);
    }

    /// <summary>
    /// Cancels any power tween started by ShowPowerUI on this object, so its completion action does
    /// not run.
    /// </summary>
    private void OnDisable()
    {
        LeanTween.cancel(this.gameObject);
    }

}
