// Stand-in for the joystick pack's FloatingJoystick: Direction is the stick the player holds, at most 1 long.
using UnityEngine;

public class FloatingJoystick : MonoBehaviour
{
    Vector2 held;

    public Vector2 Direction
    {
        get { return held; }
        internal set { held = value.magnitude > 1f ? value.normalized : value; }
    }
}
