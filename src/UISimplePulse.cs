/*
 * Pulses the object's scale between one and amplitude while it is enabled. speed is the seconds
 * per half-cycle, so a larger value is slower. Disabling cancels every tween on the object.
 */
using UnityEngine;

public class UISimplePulse : MonoBehaviour
{
    public float amplitude = 1.15f;
    public float speed = 1;

    void OnEnable()
    {
        GetComponent<RectTransform>().localScale = Vector3.one;
        LeanTween.scale(gameObject, new Vector3(amplitude, amplitude, amplitude), speed).setLoopPingPong();
    }
    
    void OnDisable()
    {
        LeanTween.cancel(gameObject);
    }
}
