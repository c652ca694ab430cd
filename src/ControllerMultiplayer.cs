/*
 * Empty popup controller; all its behaviour comes from PopupController.
 */
using UnityEngine;

public class ControllerMultiplayer : PopupController
{
    
}
