/*
 * Positions the camera rig and adds an offset chosen by the screen aspect ratio to each requested
 * position and rotation. A request is either applied at once or tweened. The last request is
 * remembered so Update can reapply it when the window size changes. Shake applies to the child
 * camera's local pose, after the resize handling.
 */
using UnityEngine;
using Welsatia.CameraShake;

public class GameCamera : MonoBehaviour
{
    public Camera camera;
    
    /// <summary>
    /// These are the child camera's local pose captured in Awake, and they are restored after each
    /// resize.
    /// </summary>
    Quaternion rot;
    Vector3 pos;

    Vector3 _tempStart;
    Vector3 _tempEnd;

    Vector3 _lastPos;
    Vector3 _lastPosOffset;
    bool _isBoss;
    
    Vector3 _lastRot;
    Vector3 _lastRotOffset;
    bool _isBossRot;
    
    /// <summary>
    /// Both start at 0, so the first Update always counts as a resize and reapplies the stored
    /// pose.
    /// </summary>
    int _lastWidth;
    int _lastHeight;

    private void Awake()
    {
        rot = camera.transform.localRotation;
        pos = camera.transform.localPosition;
    }

    public void SetCameraPosition(Vector3 position, bool instant = true, float animTime = 1f, float delay = 0.1f, bool isBoss = false)
    {
        if (instant)
        {
            transform.position = GetPositionBasedOnAspectRatio(position, isBoss);
            return;
        }
        
        // OnValueUpdate lerps between _tempStart and _tempEnd. Both are assigned in this same
        // call, before LeanTween's next update.
        LeanTween.value(gameObject, OnValueUpdate, 0f, 1f, animTime).setDelay(delay).setEaseInOutQuad();
        _tempStart = transform.position;
        _tempEnd = GetPositionBasedOnAspectRatio(position, isBoss);
    }
    
    void OnValueUpdate(float t) {
        Vector3 value = Vector3.Lerp(_tempStart, _tempEnd,t);
        // Adds a sideways arc on x equal to the curve value at t times 40 units.
        value.x += CombatManager.Instance.tileManager.movementCurve.Evaluate(t) * 40;
        transform.position =value;
    }
    
    public void SetCameraRotation(Vector3 rotation, bool instant = true, float animTime = 1f, float delay = 0.1f, bool isBoss = false)
    {
        if (instant)
        {
            transform.localEulerAngles = GetRotationBasedOnAspectRatio(rotation, isBoss);
            return;
        }


        LeanTween.rotateLocal(gameObject, GetRotationBasedOnAspectRatio(rotation, isBoss), animTime).setDelay(delay);
    }
    
    public void SetCameraPositionAndRotation(Vector3 position, Vector3 rotation, bool isBoss, bool instant = true, float animTime = 1f, float delay = 0.1f)
    {
        SetCameraPosition(position, instant, animTime, delay, isBoss);
        SetCameraRotation(rotation, instant, animTime, delay, isBoss);
    }

    private Vector3 GetPositionBasedOnAspectRatio(Vector3 position, bool isBoss)
    {
        // Maps an aspect ratio between 1.33333 and 2.16388 to 0..1, clamped. For example,
        // 1920x1080 gives 1.778, so the factor is about 0.535.
        var factor = Mathf.InverseLerp(1.33333f, 2.16388f, ((float) Screen.width / Screen.height));
        
        // The request is stored even for tweens, so a later resize reapplies the same target.
        _isBoss = isBoss;
        _lastPos = position;
        _lastPosOffset = Vector3.Lerp(isBoss ? Database.Prefabs.startOffsetBoss : Database.Prefabs.startOffset, isBoss ? Database.Prefabs.endOffsetBoss : Database.Prefabs.endOffset, factor);
        
        return _lastPos + _lastPosOffset;
    }

    private Vector3 GetRotationBasedOnAspectRatio(Vector3 rotation, bool isBoss)
    {
        var factor = Mathf.InverseLerp(1.33333f, 2.16388f, ((float)Screen.width / Screen.height));

        _isBossRot = isBoss;
        _lastRot = rotation;
        _lastRotOffset = Vector3.Lerp(isBoss ? Database.Prefabs.startOffsetBossRotation : Database.Prefabs.startOffsetRotation, isBoss ? Database.Prefabs.endOffsetBossRotation : Database.Prefabs.endOffsetRotation, factor);
        
        return _lastRot + _lastRotOffset;
    }

    private void Update()
    {
        if (_lastWidth != Screen.width || _lastHeight != Screen.height)
        {
            // A running tween is left alone, but the new size is still recorded, so that tween
            // keeps the offset it computed at its start.
            if (!LeanTween.isTweening(gameObject))
            {
                SetCameraPosition(_lastPos, true, 0f, 0f, _isBoss);
                SetCameraRotation(_lastRot, true, 0f, 0f, _isBossRot);
            }
            
            _lastWidth = Screen.width;
            _lastHeight = Screen.height;
            
            camera.transform.localRotation = rot;
            camera.transform.localPosition = pos;
        }

        ShakeResult shake = ShakeManager.I.UpdateAndGetShakeResult();
        
        // Shake overwrites the camera's local pose only on frames where the shake manager reports
        // it.
        if ( shake.DoProcessShake )
        {
            camera.transform.localPosition = shake.ShakeLocalPos;
            camera.transform.localRotation = shake.ShakeLocalRot;
        }
    }
}
