/*
 * Fades the Light on this object linearly from its starting intensity to zero over life seconds,
 * then optionally removes the Light component.
 */
using UnityEngine;

namespace EpicToonFX
{
	public class ETFXLightFade : MonoBehaviour
	{
		[Header("Seconds to dim the light")]
		public float life = 0.2f;
		public bool killAfterLife = true;

		private Light li;
		private float initIntensity;
    
        private void Start ()
        {
            if (gameObject.GetComponent<Light>())
            {
                li = gameObject.GetComponent<Light>();
                initIntensity = li.intensity;
            }
            else
            {
                print("No light object found on " + gameObject.name);
            }
        
        }
    
        void Update ()
        {
            if(gameObject.GetComponent<Light>())
            {
                // Each frame removes deltaTime/life of the starting intensity. With life 0.2 and
                // intensity 2 at 60 fps, that is about 0.17 per frame, reaching zero after about
                // 12 frames.
                li.intensity -= initIntensity * (Time.deltaTime / life);

                if (killAfterLife && li.intensity <= 0)
                {
                    // Removes only the Light, not the GameObject. With no Light left, the check
                    // above skips every later frame.
                    Destroy(gameObject.GetComponent<Light>());
                }
            }      
        }
    }
}
