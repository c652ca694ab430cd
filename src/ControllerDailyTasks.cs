/*
 * Popup controller type whose empty Start and Update add no behaviour.
 */
using UnityEngine;


public class ControllerDailyTasks: PopupController
{
    private void Start()
    {
    }

    private void Update()
    {
    }
}
