/*
 * Spins the transform every frame by rotateVector degrees per second, in local or world axes.
 */
using UnityEngine;

namespace EpicToonFX
{
	public class ETFXRotation : MonoBehaviour
	{
		[Header("Rotate axises by degrees per second")]
		public Vector3 rotateVector = Vector3.zero;
		public enum spaceEnum { Local, World }
		public spaceEnum rotateSpace;

        // Use this for initialization
        void Start () {
		
	    }
	
	    // Update is called once per frame
	    void Update () {

            if(rotateSpace == spaceEnum.Local)
            {
                // Scaling by deltaTime makes the rate independent of frame rate, so (0, 90, 0)
                // gives a quarter turn per second. Rotate without a space argument uses local
                // axes.
                transform.Rotate(rotateVector * Time.deltaTime);
            }

            if(rotateSpace == spaceEnum.World)
            {
                transform.Rotate(rotateVector * Time.deltaTime, Space.World);
            }
         }
    }
}
