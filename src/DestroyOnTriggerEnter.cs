/*
 * Deactivates or destroys this object when a collider whose layer is in layerMask enters its
 * trigger.
 */
using UnityEngine;

public class DestroyOnTriggerEnter : MonoBehaviour
{
    public LayerMask layerMask;
    public bool deactivateInsteadOfDestroy;

    void OnTriggerEnter(Collider other)
    {
        // OR-ing the layer bit leaves the mask unchanged only if that bit was already set.
        if (layerMask == (layerMask.value | (1 << other.gameObject.layer)))
        {
            if (deactivateInsteadOfDestroy)
            {
                gameObject.SetActive(false);
                return;
            }
            Destroy(gameObject);
        }
    }
}
