/*
 * Hides the start and end marker renderers each time the object is enabled, skipping unset ones.
 */
using UnityEngine;

public class OffMeshTeleport : WorldObject
{
	public MeshRenderer start;
	public MeshRenderer end;

	private void OnEnable()
	{
		if (start != null)
		{
			start.enabled = false;
		}

		if (end != null)
		{
			end.enabled = false;
		}
	}
}
