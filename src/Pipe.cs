/*
 * Carries a creature along a LineRenderer path. The agent is switched off and the creature tweens
 * through the points in two seconds. Afterwards the agent is re-enabled and warped one unit above
 * the last point.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class Pipe : ActivatableObject
{
    public LineRenderer points;

    public override void OnActivated(WorldCreatureController controller)
    {
        base.OnActivated(controller);

        List<Vector3> posList = new List<Vector3>();

        // Adds four points per segment, the start twice and the end twice. LeanTween reads them as
        // a bezier with control points on the endpoints, so each segment is a straight run. Points
        // are offset by the transform's position only.
        for (int i = 0; i < points.positionCount - 1; i++)
        {
	        posList.Add(points.GetPosition(i) + points.transform.position);
	        posList.Add(points.GetPosition(i) + points.transform.position);

	        posList.Add(points.GetPosition(i+1) + points.transform.position);

	        posList.Add(points.GetPosition(i+1) + points.transform.position);
        }
        
        controller.GetComponent<NavMeshAgent>().enabled = false;
        controller.GetComponent<WorldCreatureController>().isUsedByWorldObject = true;

        LeanTween.move(controller.gameObject, posList.ToArray(), 2f).setOnComplete(() =>
        {
         
            var agent = controller.GetComponent<NavMeshAgent>();
            var finalPos = points.GetPosition(points.positionCount-1);
        
            agent.enabled = true;
        
            agent.SetDestination(finalPos + points.transform.position + new Vector3(0,1,0));
            agent.Warp(finalPos + points.transform.position + new Vector3(0,1,0));
            
            controller.GetComponent<WorldCreatureController>().isUsedByWorldObject = false;
        });
    }
}
