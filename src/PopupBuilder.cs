/*
 * Declares a MonoBehaviour component that has no members.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PopupBuilder : MonoBehaviour
{
}
