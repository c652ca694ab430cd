/*
 * Spins the element one full turn about its local forward axis every speed seconds, until
 * disabled.
 */
using UnityEngine;

public class UISimpleRotate : MonoBehaviour
{
    public float speed = 5;

    void OnEnable()
    {
        GetComponent<RectTransform>().localEulerAngles = Vector3.zero;
        // A loop count of -1 repeats the tween without end.
        LeanTween.rotateAroundLocal(gameObject, Vector3.forward, -360, speed).setLoopCount(-1);
    }

    private void OnDisable()
    {
        LeanTween.cancel(gameObject);
    }
}
