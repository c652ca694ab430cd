/*
 * Base for hoverable world objects. CursorType reports GetCursorType, which is Default unless
 * overridden, and the hover hooks are empty.
 */
using UnityEngine;

public class WorldObject : MonoBehaviour
{
    public HoveringController.CursorIconType CursorType => GetCursorType();

    protected virtual HoveringController.CursorIconType GetCursorType()
    {
        return HoveringController.CursorIconType.Default;
    }
    
    public virtual void OnHoverEnter(bool isInRange)
    {
        
    }

    public virtual void OnHoverExit(bool isInRange)
    {
        
    }
}
