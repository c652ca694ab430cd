/*
 * Receives an animation event and tells the BossBehaviour in its parents that the second-model
 * animation is done.
 */
using UnityEngine;

public class ObjectAnimatorEvents : MonoBehaviour
{
    public void OnBossSecondModelAnimationDone()
    {
        GetComponentInParent<BossBehaviour>().OnBossGoreDone();
    }

  
}
