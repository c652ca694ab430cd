using Architecture.UpdateService.Scripts.Services.Status;
using Cysharp.Threading.Tasks;
using Facebook.Unity;
using GarderoContracts;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Popup with no behaviour beyond PopupController.
/// </summary>
public class ControllerArcadeMachine: PopupController
{


}
