/*
 * Adds an empty component to objects; it holds no fields or behaviour.
 */
using UnityEngine;

public class NeutralBabyWander : MonoBehaviour {

}
