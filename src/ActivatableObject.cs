/// <summary>
/// Base for objects a creature sets off; subclasses override its empty activation, trigger-enter
/// and trigger-exit hooks.
/// </summary>
public class ActivatableObject : WorldObject
{
    public const float acceptTime = 0.35f;
    

    public virtual void OnActivated(WorldCreatureController controller)
    {
        
    }
    
    public virtual void OnTriggerExited()
    {
        
    }
    
    public virtual void OnTriggerEntered()
    {
        
    }
}
