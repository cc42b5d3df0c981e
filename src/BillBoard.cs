/*
 * Each physics step, turns the object to face the main camera, or with lookAway set, to point the
 * same way the camera faces.
 */
using UnityEngine;

public class BillBoard : MonoBehaviour
{
    private Camera m_Camera;
    public bool lookAway;

    private void Start()
    {
        m_Camera = Camera.main;
    }

    private void FixedUpdate()
    {
        if (lookAway)
            transform.LookAt(transform.position + m_Camera.transform.forward);
        else
            transform.LookAt(m_Camera.transform);
    }
}
