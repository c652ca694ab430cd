/*
 * Walkable area that carries a surface type defined by NavMeshAgentBehaviour.
 */
using UnityEngine;

public class Surface : WalkArea
{
    public NavMeshAgentBehaviour.WorldSurfaceType surfaceType;
}
