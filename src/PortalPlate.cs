/*
 * Floor plate that shows the enter cursor and hides its visual on enable. When activated with the
 * target "multiplayer", it opens the multiplayer popup; other targets do nothing.
 */
using UnityEngine;

public class PortalPlate : ActivatableObject
{
    public GameObject visual;
    public string portalTarget;

    private void OnEnable()
    {
        visual.gameObject.SetActive(false);
    }

    protected override HoveringController.CursorIconType GetCursorType()
    {
        return HoveringController.CursorIconType.Enter;
    }

    public override void OnActivated(WorldCreatureController controller)
    {
        base.OnActivated(controller);
        
        if (portalTarget == "multiplayer")
        {
	        GameManager.PopupOpen<ControllerMultiplayer>();
        }
        
    }
}
