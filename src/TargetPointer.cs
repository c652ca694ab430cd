/*
 * Points an eye object toward the creature last passed to ShowArrow, which also tints the main
 * renderer by type and restarts the particle system. Each frame, within 0.5 units of the target
 * the eye tweens back to zero rotation once; farther away it turns toward the target with its
 * local yaw limited to ±45 degrees.
 */
using System;
using UnityEngine;

public class TargetPointer : MonoBehaviour
{
    public MeshRenderer mainRenderer;
    public GameObject eyeObj;
    public ParticleSystem system;

    private CreatureController _lastCtrl;

    /// <summary>
    /// Set once the eye has been sent to rest, so the reset tween starts only once per arrival.
    /// </summary>
    private bool isPlaced;

    public void ShowArrow(string type, CreatureController ctrl)
    {
        _lastCtrl = ctrl;

        LeanTween.cancel(eyeObj);
        if (!String.IsNullOrEmpty(type))
        {
            mainRenderer.material.SetColor("_BaseColor", Database.Colors.lobbyTargetColors.GetColor(type));
        }
        system.Stop();
        system.Play();
    }

    private void Update()
    {
        if (_lastCtrl == null) return;

        Vector3 targetPosition = _lastCtrl.transform.position;
        Vector3 pos = this.transform.position;

        float distance = Vector3.Distance(targetPosition, pos);

        if (distance < 0.5f)
        {
            if (!isPlaced)
            {
                isPlaced = true;
                LeanTween.cancel(eyeObj);
                LeanTween.rotateLocal(eyeObj, Vector3.zero, 0.25f);
            }
            return;
        }

        eyeObj.transform.LookAt(_lastCtrl.transform);

        float localAngle = eyeObj.transform.localEulerAngles.y;
        // Yaw is mapped to -180..180, then values past the limit snap to the nearer one; for
        // example 300 becomes -60, and NormalizeAngle(-60) is 300, so it clamps to -45.
        if (localAngle > 180f) localAngle -= 360f;
        if (localAngle > 45f || localAngle < -45f)
        {
            if (NormalizeAngle(localAngle) > 180f) localAngle = -45f;
            else localAngle = 45f;
        }

        eyeObj.transform.localEulerAngles = new Vector3(0f, localAngle, 0f);
        isPlaced = false;
    }

    public static float NormalizeAngle(float angle)
    {
        while (angle > 360) angle -= 360;
        while (angle < 0) angle += 360;
        return angle;
    }
}
