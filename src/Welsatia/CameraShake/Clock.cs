/*
 * Forwards pause and continue requests to a ClockTarget, calling it only when the Paused flag
 * actually changes, so repeated Pause calls reach the target once.
 */
using UnityEngine;

namespace Welsatia.CameraShake
{
    [System.Serializable]
    public class Clock : MonoBehaviour
    {
        [SerializeField]
        protected ClockTarget clockTarget;

        /// <summary>
        /// This flag is public, so setting it directly changes state without notifying the target.
        /// </summary>
        public bool Paused = false;

        public void SetClockTarget(ClockTarget clockTarget)
        {
            this.clockTarget = clockTarget;
        }

        public void Pause()
        {
            if (!Paused)
            {
                clockTarget.Pause();
                Paused = true;
            }
        }

        public void Continue()
        {
            if (Paused)
            {
                clockTarget.Continue();
                Paused = false;
            }

        }
    }
}
