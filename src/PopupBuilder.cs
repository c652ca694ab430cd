using TMPro;
using UnityEngine;
using UnityEngine.UI;
using GarderoContracts;

/// <summary>
/// Has no members at present.
/// </summary>
public class PopupBuilder : MonoBehaviour
{
}
