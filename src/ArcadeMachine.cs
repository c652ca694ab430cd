/// <summary>
/// Arcade cabinet in the world that shows the speak cursor. On both normal and long-range
/// interaction it runs the base handling and then opens the arcade machine popup.
/// </summary>
public class ArcadeMachine : InteractableObject
{
    protected override HoveringController.CursorIconType GetCursorType()
    {
        return HoveringController.CursorIconType.Speak;
    }

    public override void OnInteract(WorldCreatureController controller)
    {
        base.OnInteract(controller);
        
        GameManager.PopupOpen<ControllerArcadeMachine>();
    }
    
    public override void OnInteractLongRange(WorldCreatureController controller)
    {
        base.OnInteractLongRange(controller);
        
        GameManager.PopupOpen<ControllerArcadeMachine>();
    }
}
