/*
 * Before showing the result, closes all tooltips, force-disconnects a battle that is still
 * connected, then passes the contract to the view.
 */
using UnityEngine;


public class ControllerCombatResult: PopupController
{
    public void Initialize(GameResultContract contract)
    {
        GameManager.CommonUI.CloseAllTooltips();

        if (GameManager.Connection.Battle.IsConnected)
            GameManager.Connection.Battle.DisconnectForced();
        
        view.As<ViewCombatResult>().Initialize(contract);
    }
}
