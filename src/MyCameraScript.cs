/*
 * Adds ShakeManager's per-frame shake offset to the camera pose captured at startup.
 */
using UnityEngine;
using Welsatia.CameraShake;

public class MyCameraScript : MonoBehaviour
{
    private Quaternion rot;
    private Vector3 pos;

    private void Awake()
    {
        rot = transform.rotation;
        pos = transform.position;
    }

    /// <summary>
    /// Restoring the saved pose first keeps offsets from piling up across frames. The saved values
    /// are world-space, while the shake is added in local space.
    /// </summary>
    void Update()
    {
        this.transform.rotation = rot;
        this.transform.position = pos;

        var shakeResult = ShakeManager.I.UpdateAndGetShakeResult();

        if (shakeResult.DoProcessShake)
        {
            this.transform.localPosition += shakeResult.ShakeLocalPos;
            this.transform.localRotation *= shakeResult.ShakeLocalRot;
        }
    }
}
