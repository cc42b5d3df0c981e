/*
 * Keeps the camera at an offset from a target while looking at a point above it. When a health
 * value falls inside a set band, it eases the offset's height over three seconds.
 */
using UnityEngine;
[ExecuteInEditMode]
public class CameraFollow : MonoBehaviour {

    internal static CameraFollow Instance { get; set; }
    public Transform target;
    public Vector3 lookAtHeight;
    public Vector3 offset;
    private Vector3 initPos;
    public int minHealthToMoveCamera;
    public int maxHealthTillCameraMove;
    public AnimationCurve cameraHeightCurve;

    void Awake()
    {
        Instance = this;
        // Saves the starting offset so that height changes are measured from it and don't build on
        // each other.
        initPos = offset;
    }

    void LateUpdate () {
        if (target != null)
        {
            transform.position = target.position + offset;
            transform.LookAt(target.position + lookAtHeight);
        }
    }

    internal void SetHealth(int num)
    {
        if (num < minHealthToMoveCamera || num > maxHealthTillCameraMove)
        {
            return;
        }
        // Stops any running tween first, so two height tweens don't fight.
        LeanTween.cancel(gameObject);
        // With min 10, max 30 and num 20, the curve is read at (20-10)/20 = 0.5, and the height
        // tweens to initPos.y plus that curve value.
        LeanTween.value(gameObject, offset.y, initPos.y + cameraHeightCurve.Evaluate((float)(num - minHealthToMoveCamera) / (maxHealthTillCameraMove - minHealthToMoveCamera)), 3f).setOnUpdate(v => { offset.y = v; });
    }
}
