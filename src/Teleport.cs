/*
 * Paired teleport pad. It passes the other pad to the creature's SetIgnoreObject, then moves the
 * creature's agent to one unit above that pad's spawn point.
 */
using UnityEngine;
using UnityEngine.AI;

public class Teleport : ActivatableObject
{
    public Teleport otherSide;
    public GameObject spawnPoint;
    
    public override void OnActivated(WorldCreatureController controller)
    {
        base.OnActivated(controller);

        controller.SetIgnoreObject(otherSide);
        
        NavMeshAgent agent = controller.GetComponent<NavMeshAgent>();
        agent.SetDestination(otherSide.spawnPoint.transform.position + new Vector3(0, 1, 0));
        agent.Warp(otherSide.spawnPoint.transform.position + new Vector3(0, 1, 0));
    }
}
