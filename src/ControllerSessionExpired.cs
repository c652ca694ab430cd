/*
 * Popup controller that forwards a title key and a description key to its session-expired view.
 */
using UnityEngine;

public class ControllerSessionExpired : PopupController
{
    public ViewSessionExpired View { get { return view as ViewSessionExpired; } }

    public void Initialize(string titleKey, string descrKey)
    {
        View.Initialize(titleKey, descrKey);
    }
}
