/*
 * Popup controller with no behaviour beyond the base popup.
 */
using UnityEngine;

public class ControllerReplays : PopupController
{    
}
