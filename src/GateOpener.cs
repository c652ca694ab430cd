/*
 * Opens a gate by scrubbing its animator's "Open" state with a tween, then warns that the dungeon
 * cannot be entered. Leaving the trigger scrubs the gate back closed.
 */
using UnityEngine;

public class GateOpener : ActivatableObject
{
    public Animator Gate;

    public override void OnActivated(WorldCreatureController controller)
    {
        base.OnActivated(controller);

        Gate.speed = 1;
        
        Gate.speed = 0;
        Gate.SetTrigger("Open");
        
        Gate.speed = 0;
        
        // With speed at 0 the animator does not advance on its own, so OnUpdated drives the
        // normalized time from 0 to 1 over one second.
        LeanTween.value(this.gameObject, OnUpdated, 0f, 1f, 1f);

        LeanTween.delayedCall(1f, (o) =>
        {
            GameManager.AddSystemMessage(GameManager.Localization.GetLocalizedValue("cant_enter_dungeon"), SystemMessages.MessageType.warning);
        });
    }

    void OnUpdated(float val)
    {
        Gate.Play("Open", 0, val);
    }

    public override void OnTriggerExited()
    {
        base.OnTriggerExited();
        Gate.speed = 0;
        
        // Cancels this object's tweens first so that closing does not overlap an unfinished
        // opening.
        LeanTween.cancel(gameObject);
        LeanTween.value(this.gameObject, OnUpdated, 1f, 0f, 1f);
    }
    
    public override void OnTriggerEntered()
    {
         base.OnTriggerEntered();
    }
}
