using UnityEngine;

/// <summary>
/// "Reconnecting" notice: shown when the game server stops answering and hidden again once the
/// connection is back.
/// </summary>
public class UIDisconnectContainer : MonoBehaviour
{
    [SerializeField] private GameObject content;

    /// <summary>
    /// Subscribed for the object's whole life (not only while enabled), since the notice must
    /// appear while hidden.
    /// </summary>
    private void Awake()
    {
        ConnectionManager.OnReachablilityLost += OnReachabilityLost;
        ConnectionManager.OnReachablilityGained += OnReachabilityGained;
        content.SetActive(false);
    }

    private void OnDestroy()
    {
        ConnectionManager.OnReachablilityLost -= OnReachabilityLost;
        ConnectionManager.OnReachablilityGained -= OnReachabilityGained;
    }

    private void OnReachabilityLost()
    {
        content.SetActive(true);
    }

    private void OnReachabilityGained()
    {
        content.SetActive(false);
    }
}
