using UnityEngine;

/// <summary>
/// A notification badge. Once registered under an address (see NotificationRegistry) the badge
/// object is shown while a matching notification is pending and hidden otherwise. The badge is this
/// object unless another one is set. Targets with an Id set in the scene register at Start; others
/// through RegisterWithId.
/// </summary>
public class NotificationTarget : MonoBehaviour
{
    public string Id;

    [SerializeField] private GameObject badge;

    public GameObject Badge => badge != null ? badge : gameObject;

    private bool _registered;

    private void Start()
    {
        if (!_registered && !string.IsNullOrEmpty(Id))
        {
            Register();
        }
    }

    public void RegisterWithId(string id)
    {
        Id = id;
        Register();
    }

    /// <summary>
    /// Shows or hides the badge from the registry's pending notifications.
    /// </summary>
    public void Refresh()
    {
        if (NotificationRegistry.Instance == null)
        {
            return;
        }

        Badge.SetActive(NotificationRegistry.Instance.HasNotification(Id));
    }

    private void Register()
    {
        if (NotificationRegistry.Instance == null)
        {
            return;
        }

        _registered = true;
        NotificationRegistry.Instance.RegisterTarget(this);
    }

    private void OnDestroy()
    {
        if (_registered && NotificationRegistry.Instance != null)
        {
            NotificationRegistry.Instance.UnregisterTarget(this);
        }
    }
}
