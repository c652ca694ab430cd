/*
 * Base component whose Pause and Continue do nothing until overridden.
 */
using UnityEngine;

namespace Welsatia.CameraShake
{
    public class ClockTarget : MonoBehaviour
    {
        public virtual void Pause()
        {

        }

        public virtual void Continue()
        {

        }
    }
}
