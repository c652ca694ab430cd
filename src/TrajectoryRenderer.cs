using UnityEngine;

/// <summary>
/// Draws an aimed path (PrefabDatabase.TrajectoryRenderer).
/// </summary>
public class TrajectoryRenderer : MonoBehaviour
{
}
