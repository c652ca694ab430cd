/*
 * Seat that carries a creature. Entering parents the creature under creaturePosition and switches
 * off its navigation so it moves with the cart. Leaving unparents it and switches navigation back
 * on.
 */
using PathCreation.Examples;
using UnityEngine;
using UnityEngine.AI;

public class Cart : InteractableObject
{
    public Transform creaturePosition;
    public PathFollower pathFollower;

    public override void OnHoverEnter(bool isInRange)
    {
        base.OnHoverEnter(isInRange);
    }

    public override void OnHoverExit(bool isInRange)
    {
        base.OnHoverExit(isInRange);
    }

    protected override HoveringController.CursorIconType GetCursorType()
    {
        return HoveringController.CursorIconType.Enter;
    }

    public override void RemoveAffect(WorldCreatureController controller)
    {
        base.RemoveAffect(controller);
        
        // Passing true keeps the creature at its current world position instead of snapping it.
        controller.transform.SetParent(null, true);
        controller.SetAffectObj(null);
        
        controller.navMeshBehaviour.Agent.enabled = true;
        controller.navMeshBehaviour.enabled = true;
    }

    public override void AddAffect(WorldCreatureController target)
    {
        base.AddAffect(target);
        
        target.transform.SetParent(creaturePosition);
        target.transform.localPosition = Vector3.zero;
        
        // Both the agent and its behaviour are disabled, so neither moves the creature while it is
        // parented.
        target.navMeshBehaviour.Agent.enabled = false;
        target.navMeshBehaviour.enabled = false;
    }
}
