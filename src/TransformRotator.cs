/*
 * Spins the object every frame on the chosen local axes.
 */
using UnityEngine;

public class TransformRotator : MonoBehaviour
{
    public bool x;
    public bool y;
    public bool z;
    public int speed = 1;

    private void Update()
    {
        Vector3 rotation = transform.localEulerAngles;
        // This is degrees per frame. Speed 1 turns -100 degrees per second, about -1.67 degrees
        // per frame at 60 fps.
        float val = Time.deltaTime * -speed * 100;
        transform.localEulerAngles = new Vector3(x ? rotation.x + val : rotation.x, y ? rotation.y + val : rotation.y, z ? rotation.z + val : rotation.z);
    }
}
