// Stand-in for the Path Creator asset's PathCreation.Examples.PathFollower: there is no path asset here, so
// SetPosition (the lobby cart position from the server) moves nothing.
using UnityEngine;

namespace PathCreation.Examples
{
    public class PathFollower : MonoBehaviour
    {
        public void SetPosition(float value) { }
    }
}
