/*
 * Floats a pop-up up by height over duration, then deactivates it.
 */
using UnityEngine;

public class PlusOneMovement : MonoBehaviour
{
    public float height;
    public float duration;

    private void OnEnable()
    {
        Vector3 pos = transform.position;
        pos.y += height;

        LeanTween.move(this.gameObject, pos, duration).setEaseOutQuad().setOnComplete(
            () =>
            {
                // Deactivation makes the object inactive, so PoolerScript.GetPooledObject can hand
                // it out again.
                gameObject.SetActive(false);
            });
    }
}
