using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the notification badges in step with the pending notifications. A notification with key
/// and id is addressed as "&lt;path of the key&gt;/&lt;id&gt;" (e.g. "DailyQuest/q1" for a
/// completed daily quest); a NotificationTarget registered with that address, or with a path above
/// it such as "DailyQuest", shows its badge while the notification is complete.
/// </summary>
public class NotificationRegistry : MonoBehaviour
{
    [Serializable]
    public class KeyPath
    {
        public string key;
        public string path;
    }

    public static NotificationRegistry Instance { get; private set; }

    /// <summary>
    /// Keys without an entry use the key itself as the path.
    /// </summary>
    public List<KeyPath> paths = new List<KeyPath>
    {
        new KeyPath { key = "daily_quest_completed", path = "DailyQuest" },
        new KeyPath { key = "upgrade_zee", path = "UpgradeZee" },
    };

    public NotificationLibrary NotificationLibrary { get; private set; } = new NotificationLibrary();

    private readonly List<NotificationTarget> _targets = new List<NotificationTarget>();

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }

        NotificationLibrary.Changed += RefreshTargets;
    }

    private void OnDestroy()
    {
        NotificationLibrary.Changed -= RefreshTargets;
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// Records the notification; its badges show once progress reaches required.
    /// </summary>
    public void AddToSequence(string key, int required, int progress, string id)
    {
        NotificationLibrary.Set(key, id, required, progress);
    }

    /// <summary>
    /// Drops the notification for key and id, whatever its counts, and hides its badges.
    /// </summary>
    public void RemoveFromSequence(string key, int required, int progress, string id)
    {
        NotificationLibrary.Remove(key, id);
    }

    public string GetAddress(string key, string id)
    {
        var entry = paths.Find(keyPath => keyPath.key == key);
        var path = entry != null && !string.IsNullOrEmpty(entry.path) ? entry.path : key;
        return string.IsNullOrEmpty(id) ? path : path + "/" + id;
    }

    /// <summary>
    /// True while a complete notification sits at the address or below it.
    /// </summary>
    public bool HasNotification(string address)
    {
        if (string.IsNullOrEmpty(address))
        {
            return false;
        }

        foreach (var item in NotificationLibrary.Items)
        {
            if (!item.IsComplete)
            {
                continue;
            }

            var itemAddress = GetAddress(item.key, item.id);
            if (itemAddress == address || itemAddress.StartsWith(address + "/", StringComparison.Ordinal))
            {
                return true;
            }
        }

        return false;
    }

    public void RegisterTarget(NotificationTarget target)
    {
        if (!_targets.Contains(target))
        {
            _targets.Add(target);
        }

        target.Refresh();
    }

    public void UnregisterTarget(NotificationTarget target)
    {
        _targets.Remove(target);
    }

    private void RefreshTargets()
    {
        // Destroyed targets compare equal to null and are dropped here.
        _targets.RemoveAll(target => target == null);
        for (int i = 0; i < _targets.Count; i++)
        {
            _targets[i].Refresh();
        }
    }
}
