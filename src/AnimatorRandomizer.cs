/*
 * Each time the object is enabled, restarts the clip playing on the Animator's base layer at a
 * random normalized time. It does nothing if there is no Animator or no current clip.
 */
using UnityEngine;

public class AnimatorRandomizer : MonoBehaviour
{
    #region UNITY EVENTS

    private void OnEnable()
    {
        Randomize();
    }

    #endregion

    #region METHODS

    public void Randomize()
    {
        var animator = GetComponent<Animator>();

        if (animator == null)
        {
            return;
        }
        
        var clipInfo = animator.GetCurrentAnimatorClipInfo(0);

        if (clipInfo == null || clipInfo.Length == 0 )
        {
            return;
        }

        var currentClip = clipInfo[0];
	    
        var name = currentClip.clip.name;
	    
        // The value is a normalized time, so 0.5 starts the clip halfway through.
        var randomValue = Random.Range(0f, 1f);
	    
        animator.Play(name, 0, randomValue);
    }

    #endregion
}
