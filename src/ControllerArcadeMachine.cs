/*
 * Popup controller type that adds nothing to the PopupController base.
 */
using Cysharp.Threading.Tasks;
using Facebook.Unity;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

public class ControllerArcadeMachine: PopupController
{


}
