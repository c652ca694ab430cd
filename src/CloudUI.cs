/*
 * Opens the ControllerSettings popup through GameManager.PopupOpen when OpenSettingsWindow is
 * called.
 */
using UnityEngine;
public class CloudUI : MonoBehaviour
{
    public void OpenSettingsWindow()
    {
        GameManager.PopupOpen<ControllerSettings>(null, false);
    }
}
