// Stand-in for the Path Creator asset's PathCreation.Examples.PathFollower: there is no path asset here, so the
// follower keeps the path fraction it was given (the lobby cart position from the server).
using UnityEngine;

namespace PathCreation.Examples
{
    public class PathFollower : MonoBehaviour
    {
        /// <summary>Last fraction (0..1) along the path set by SetPosition.</summary>
        public float position;

        public void SetPosition(float value)
        {
            position = value;
        }
    }
}
