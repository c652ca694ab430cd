/*
 * Declares a MonoBehaviour with no members, so it adds no behaviour when attached.
 */
using UnityEngine;
using UnityEngine.Networking;

public class DevQuickCheats : MonoBehaviour
{
}
