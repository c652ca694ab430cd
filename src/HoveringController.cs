/*
 * Tracks which world object is under the pointer and keeps the cursor icon in step with it.
 * NavigationController raycasts from the pointer and passes the hits to RayHoveringUpdate. That
 * method picks the hit nearest the camera, sends hover exit and enter calls when the hovered
 * object changes, and chooses the cursor. SetCursorIcon remembers the last icon and visibility, so
 * the cursor texture is only set again when one of them changes.
 */
using UnityEngine;

[RequireComponent(typeof(NavigationController))]
public class HoveringController : MonoBehaviour
{
    public enum CursorIconType
    {
        Unset,
        Default,
        Speak,
        Enter,
    }
    
    private NavigationController navigation;

    private WorldObject _lastHoverObj;
    
    private CursorIconType _currentCursor;
    private bool _lastVisibleState;

    private void Awake()
    {
        navigation = GetComponent<NavigationController>();
    }

    /// <summary>
    /// Only the first results entries of hits are read, since the array is reused and later slots
    /// may hold old hits. A distance of -1 means no nearest hit has been chosen yet.
    /// </summary>
    public void RayHoveringUpdate(RaycastHit[] hits, Camera cam, int results)
    {
        Transform nearestObj = null;
        float distance = -1;

        int i = 0;
        foreach (RaycastHit hit in hits)
        {
            if (i >= results) continue;
            i++;

            var hitDistance = Vector3.Distance(hit.point, cam.transform.position);

            if (distance.Equals(-1) || distance > hitDistance)
            {
                nearestObj = hit.transform;
                distance = hitDistance;
            }
        }

        WorldObject hovered = null;
        if (nearestObj != null && nearestObj.transform != null)
        {
            hovered = nearestObj.transform.GetComponent<WorldObject>();
        }

        bool isInInteractableRange = hovered != null && navigation.IsInInteractionRange(hovered);

        if (nearestObj == null)
        {
            if (_lastHoverObj != null)
            {
                _lastHoverObj.OnHoverExit(isInInteractableRange);
                _lastHoverObj = null;
            }
            SetCursorIcon(CursorIconType.Default);
            return;
        }

        if (_lastHoverObj != null && _lastHoverObj != hovered)
        {
            _lastHoverObj.OnHoverExit(isInInteractableRange);
            _lastHoverObj = null;
        }

        if (hovered != null && _lastHoverObj != hovered)
        {
            hovered.OnHoverEnter(isInInteractableRange);
            _lastHoverObj = hovered;
        }

        // For carts and portals, the cursor variant shows whether the player is in range. An
        // object flagged always in range counts as in range whatever the distance.
        if (hovered != null)
        {
            if (hovered is Cart || hovered is Portal)
            {
                if (hovered is InteractableObject interactableObject && interactableObject.IsAlwaysInRange)
                {
                    isInInteractableRange = true;
                }

                SetCursorIcon(hovered.CursorType, isInInteractableRange);
            }
            else
            {
                SetCursorIcon(hovered.CursorType);
            }
        }
        else
        {
            SetCursorIcon(CursorIconType.Default);
        }
    }

    private void SetCursorIcon(CursorIconType type, bool visible = true)
    {
        if (_currentCursor != type || _lastVisibleState != visible)
        {
            var cursorIcon = Database.Sprites.cursorTextures.GetTextureById(type.ToString(), visible);
            var tex = visible ? cursorIcon.texture : cursorIcon.alternative;
            // The hotspot is the offset taken as a fraction of the texture size, so an offset of
            // (0.5, 0.5) on a 32 by 32 texture gives (16, 16).
            Cursor.SetCursor(tex, new Vector2(tex.width * cursorIcon.offset.x, tex.height * cursorIcon.offset.y), CursorMode.Auto);
            _currentCursor = type;
            _lastVisibleState = visible;
        }
    }
}
