/*
 * Turns joystick input into force on the player's rigidbody and turns the player model to face the
 * direction of travel. The first input after StartMovement starts the player's flock moving.
 */
using UnityEngine;

public class PlayerMovement : MonoBehaviour
{
    public float movementSpeed;
    public FloatingJoystick joystick;
    public Transform playerModel;

    Rigidbody playerRigidbody;
    internal SphereCollider sphereCol;

    internal Vector2 joystickDir;
    private Vector3 dir;
    Vector3 newPos;

    public float rotationSpeed;

    /// <summary>
    /// Points to the most recently awakened instance, which ParentController's speed power changes.
    /// </summary>
    internal static PlayerMovement Instance { get; set; }
    private void Awake()
    {
        Instance = this;
        playerRigidbody = GetComponent<Rigidbody>();
        sphereCol = GetComponent<SphereCollider>();
        parentController = GetComponent<ParentController>();

        joystickDir = Vector2.zero;
    }

    ParentController parentController;
    bool isMoving;

    internal void StartMovement()
    {
        parentController = GetComponentInChildren<ParentController>(true);
        isMoving = false;
    }

    internal void StopMovement()
    {
        joystickDir = Vector2.zero;
        parentController.StopMovement();
    }
    private void Update()
    {
        // Releasing the joystick keeps the last joystickDir, so the force continues until
        // StopMovement sets it to zero.
        if (joystick.Direction != Vector2.zero)
        {
            joystickDir = joystick.Direction.normalized * movementSpeed;
            if (isMoving == false)
            {
                isMoving = true;
                parentController.canMoveChildren = true;
                parentController.StartMovement();
            }
        }

        // The 2D joystick y value maps onto the world z axis.
        dir.x = joystickDir.x;
        dir.z = joystickDir.y;

        if (dir != Vector3.zero)
        {
            Quaternion targetRotation = Quaternion.LookRotation(dir);
            playerModel.rotation = Quaternion.Slerp(playerModel.rotation, targetRotation, rotationSpeed * Time.deltaTime);
        }
    }

    private void FixedUpdate()
    {
        // The force is applied as acceleration every physics step, so its size follows
        // movementSpeed and is not scaled by the body's mass.
        playerRigidbody.AddForce(dir, ForceMode.Acceleration);
    }
}
