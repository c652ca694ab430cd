using UnityEngine;

/// <summary>
/// Prefab slot for drawing an aimed path (PrefabDatabase.TrajectoryRenderer); nothing draws with
/// it yet.
/// </summary>
public class TrajectoryRenderer : MonoBehaviour
{
}
