/*
 * Keeps a camera rig on a target and zooms by moving a pivot between minPosition and maxPosition2,
 * with zoom t 0 giving minPosition and t 1 giving maxPosition2.
 */
using UnityEngine;

public class MainViewCameraController : MonoBehaviour
{
    public AudioListener audioListener;
    Transform target;
    public Transform CameraZoomPivot;
    public Vector3 minPosition;
    public Vector3 maxPosition;
    public Vector3 maxPosition2;
    private float currentZoom;

    public MainViewCameraController()
    {
    
    }
    public void GetPosition()
    {
        // Places the far zoom limit three quarters of the way to maxPosition. For example, (0,0,0)
        // and (0,0,-20) give (0,0,-15).
        maxPosition2 = Vector3.Lerp(minPosition, maxPosition, 0.75f);
    }
    void Start()
    {
        // Starts at half zoom, using whatever maxPosition2 holds at that moment.
        SetCameraZoom(0.5f);
    }

    public void AssignTarget(Transform t)
    {
        target = t;
    }

    /// <summary>
    /// Runs in LateUpdate, after the target has moved during Update.
    /// </summary>
    void LateUpdate()
    {
        if (target == null) return;
        if(Vector3.Distance(this.transform.position, target.transform.position) > Mathf.Epsilon)
           transform.position = target.transform.position;
    }
    public void ForceTargetPosition()
    {
        if (target == null) return;
        transform.position = target.transform.position;
    }
    
    
    public Vector3 GetCameraZoomByT(float t)
    {
        return Vector3.Lerp(minPosition, maxPosition2, t);
    }

    public float CurrentZoom
    {
        get { return currentZoom; }
    }

    public void SetCameraZoom(float t)
    {
        currentZoom = t;
        CameraZoomPivot.localPosition = GetCameraZoomByT(currentZoom);
    }
    
}
