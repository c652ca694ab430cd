/*
 * Popup controller that forwards the acceptance callback to the privacy policy view.
 */
using UnityEngine;
using UnityEngine.Events;
using Cysharp.Threading.Tasks;

public class ControllerPrivacyPolicy : PopupController
{
    public void Initialize(System.Action accepted)
    {
        (view as ViewPrivacyPolicy).Initialize(accepted);
    }
}
