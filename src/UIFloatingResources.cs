using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Flies a bunch of resource icons across the screen, from where a resource was earned to the box
/// that counts it (the ObjectTargetItem registered under the item type, see UIResourceBox) or to a
/// given end point. Positions are screen positions on this overlay; world points are projected
/// through the gameplay camera.
/// </summary>
public class UIFloatingResources : MonoBehaviour
{
    /// <summary>
    /// Describes one bunch: how many icons of which item, from where to where, and what to do when
    /// they have arrived.
    /// </summary>
    public class FloatingAnimationConstructor
    {
        public int _amount;
        public ItemType _type;
        public Transform _startPoint;
        /// <summary>
        /// Used when _customEndPoint is set; otherwise the registered box of _type is the target.
        /// </summary>
        public GameObject _endPoint;
        public JobTargetCamera _startCamera;
        public JobTargetCamera _endCamera;
        /// <summary>
        /// Scatters the icons around the start before they fly.
        /// </summary>
        public bool _isSpread;
        public bool _startSound;
        public bool _customEndPoint;
        /// <summary>
        /// Uses customItemSize (pixels) instead of the template's size.
        /// </summary>
        public bool _customSize;
        public float customItemSize;
        /// <summary>
        /// Screen offset added to the start position.
        /// </summary>
        public Vector3 offset;
        public Action finishCallback;
    }

    /// <summary>
    /// Icon template; each flying icon is a copy.
    /// </summary>
    public Image iconTemplate;

    public int maxIcons = 10;
    public float flyTime = 0.6f;
    public float iconInterval = 0.05f;
    public float spreadRadius = 80f;

    /// <summary>
    /// Starts the bunch. finishCallback runs once, when the last icon arrives, or at once when
    /// there is no target to fly to.
    /// </summary>
    public void RunFloatingResourceBunch(FloatingAnimationConstructor bunch)
    {
        ItemData itemData = Database.Items.GetItemByType(bunch._type);

        Transform end = null;
        JobTargetCamera endCamera = bunch._endCamera;
        if (bunch._customEndPoint)
        {
            end = bunch._endPoint != null ? bunch._endPoint.transform : null;
        }
        else if (ObjectTargetRegistry.Instance != null)
        {
            var target = ObjectTargetRegistry.Instance.GetTargetObjectById(bunch._type.ToString());
            if (target != null)
            {
                end = target.transform;
                endCamera = target.targetCamera;
            }
        }

        if (bunch._startPoint == null || end == null)
        {
            bunch.finishCallback?.Invoke();
            return;
        }

        if (bunch._startSound && itemData != null)
        {
            itemData.FloatingAudioStart?.Play();
        }

        Vector3 start = ToScreen(bunch._startPoint.position, bunch._startCamera) + bunch.offset;
        Vector3 endPosition = ToScreen(end.position, endCamera);
        int count = Mathf.Clamp(bunch._amount, 1, maxIcons);
        int arrived = 0;

        for (int i = 0; i < count; i++)
        {
            var icon = Instantiate(iconTemplate, transform);
            icon.gameObject.SetActive(true);
            if (itemData != null)
            {
                icon.sprite = itemData.Icon;
            }

            if (bunch._customSize)
            {
                icon.GetComponent<RectTransform>().sizeDelta = new Vector2(bunch.customItemSize, bunch.customItemSize);
            }

            Vector3 from = start;
            if (bunch._isSpread)
            {
                // Evenly round the start, so the bunch opens up before flying.
                double angle = 2.0 * Math.PI * i / count;
                from += new Vector3((float)Math.Cos(angle), (float)Math.Sin(angle), 0f) * spreadRadius;
            }

            icon.transform.position = from;

            LeanTween.move(icon.gameObject, endPosition, flyTime)
                .setDelay(i * iconInterval)
                .setEaseInQuad()
                .setOnComplete(() =>
                {
                    Destroy(icon.gameObject);
                    arrived++;
                    if (arrived == count)
                    {
                        if (itemData != null)
                        {
                            itemData.FloatingAudioEnd?.Play();
                        }

                        bunch.finishCallback?.Invoke();
                    }
                });
        }
    }

    /// <summary>
    /// UI positions already are screen positions; world positions go through the combat camera
    /// (or the main camera outside combat).
    /// </summary>
    private static Vector3 ToScreen(Vector3 position, JobTargetCamera cameraType)
    {
        if (cameraType == JobTargetCamera.UI)
        {
            return position;
        }

        Camera cam = CombatManager.Instance != null ? CombatManager.Instance.mainCamera.camera : Camera.main;
        if (cam == null)
        {
            return position;
        }

        Vector3 screen = cam.WorldToScreenPoint(position);
        screen.z = 0f;
        return screen;
    }
}
