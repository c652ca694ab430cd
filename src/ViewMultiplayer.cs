/*
 * Popup that sets its title on open and, when play is chosen, spends energy and closes itself.
 */
using TMPro;
using UnityEngine;

public class ViewMultiplayer : PopupView
{
    public TMP_Text dungeonName;

    public override void OnOpen()
    {
        base.OnOpen();
        dungeonName.SetText("Multiplayer");
    }

    public void PlayMultiplayer()
    {
        GameManager.Data.UseEnergy();
        Back();
    }
}
