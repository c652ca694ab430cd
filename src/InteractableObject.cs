/*
 * Base for clickable world objects. Only a Cart can carry a creature. Interacting with one toggles
 * the creature in or out, and it tells the lobby connection before changing local state.
 */
using UnityEngine;

public class InteractableObject : WorldObject
{
    public bool IsAlwaysInRange;
    
    public bool isAffectable => this is Cart;

    public virtual void OnInteract(WorldCreatureController controller)
    {
        if (isAffectable && controller != null)
        {
            // The creature is already riding this object, so the interaction means leaving.
            if (controller.AffectedBy == this)
            {
                GameManager.Connection.Lobby.LeaveCart();
                
                RemoveAffect(controller);
            }
            else
            {
                GameManager.Connection.Lobby.EnterCart();
                
                AddAffect(controller);
            }
        }
    }

    /// <summary>
    /// Always leaves, without checking whether the creature is riding this object.
    /// </summary>
    public void RemoveAffectLocally(WorldCreatureController creature)
    {
        GameManager.Connection.Lobby.LeaveCart();
        
        RemoveAffect(creature);
    }
    
    public virtual void OnInteractLongRange(WorldCreatureController controller)
    {
        
    }

    public virtual void RemoveAffect(WorldCreatureController controller)
    {
        controller.SetAffectObj(null);
    }

    public virtual void AddAffect(WorldCreatureController target)
    {
        target.SetAffectObj(this);
    }
}
