/*
 * Asset listing pooled prefabs, each with an id and the number of instances to create up front.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "[Container]ObjectPooling", menuName = "Containers/Pooling", order = 1)]
public class GamePoolingData : ScriptableObject
{
    public PoolingDataContainer[] Objects;
}

[System.Serializable]
public struct PoolingDataContainer
{
    public string genericId;
    /// <summary>
    /// A read-only alias for genericId.
    /// </summary>
    public string Id { get { return genericId; } }
    public int initialAmount;
    public GameObject Prefab;
}
