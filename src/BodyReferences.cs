/*
 * Holds transforms that mark points on a creature model. FindBounds copies the world-space bounds
 * size of the parent BodyBehaviour's main mesh into modelBounds.
 */
using UnityEngine;

public class BodyReferences : MonoBehaviour
{
	public Vector3 modelBounds;
	[field: SerializeField] public Transform Ability1Spawn { get; private set; }
	[field: SerializeField] public Transform Ability1LookAtPoint { get; private set; }
	[field: SerializeField] public Transform OnHitPoint { get; private set; }
	[field: SerializeField] public Transform SelfieCamera { get; private set; }
	
	
	public Transform attackPoint;

	public void FindBounds()
	{
		var bodyBehaviour = GetComponentInParent<BodyBehaviour>();
		
		// If no body or main mesh is found, modelBounds keeps its previous value.
		if (bodyBehaviour != null && bodyBehaviour.mainMesh != null)
		{
			modelBounds = GetComponentInParent<BodyBehaviour>().mainMesh.bounds.size;
		}
	}
}
