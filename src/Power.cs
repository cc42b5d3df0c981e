/*
 * Marks a pickup as a shield or speed power and makes it pop in, only becoming collectable once it
 * is fully grown.
 */
using UnityEngine;

public class Power : MonoBehaviour
{
    public bool isShield;
    internal bool isCollected;


    private SphereCollider col;

    private void Awake()
    {
        col = GetComponent<SphereCollider>();
    }

    /// <summary>
    /// Grows from zero to the scale it had when enabled over 0.25 seconds. The collider turns on
    /// and isCollected resets only at the end, so a reused pickup cannot be collected while
    /// growing.
    /// </summary>
    private void OnEnable()
    {
        Vector3 tempScale = transform.localScale;
        transform.localScale = Vector3.zero;
        LeanTween.scale(this.gameObject, tempScale, 0.25f).setEase(LeanTweenType.easeOutCubic).setOnComplete(
            () =>
            {
                col.enabled = true;
                isCollected = false;
            });
    }

    /// <summary>
    /// Keeps the collider off until the next grow-in tween completes.
    /// </summary>
    private void OnDisable()
    {
        col.enabled = false;
    }
}
