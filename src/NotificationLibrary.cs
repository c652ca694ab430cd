using System;
using System.Collections.Generic;

/// <summary>
/// The pending notifications, one per key and id. A notification is shown once its progress has
/// reached what it requires.
/// </summary>
[Serializable]
public class NotificationLibrary
{
    [Serializable]
    public class Notification
    {
        public string key;
        public string id;
        public int required;
        public int progress;

        public bool IsComplete => progress >= required;
    }

    public List<Notification> Items = new List<Notification>();

    /// <summary>
    /// Raised after every change, so the registry can refresh its badges.
    /// </summary>
    public event Action Changed;

    public Notification Get(string key, string id)
    {
        return Items.Find(item => item.key == key && item.id == id);
    }

    /// <summary>
    /// Adding the same key and id again updates the existing entry instead of adding a second one.
    /// </summary>
    public void Set(string key, string id, int required, int progress)
    {
        var item = Get(key, id);
        if (item == null)
        {
            item = new Notification { key = key, id = id };
            Items.Add(item);
        }

        item.required = required;
        item.progress = progress;
        Changed?.Invoke();
    }

    public void Remove(string key, string id)
    {
        if (Items.RemoveAll(item => item.key == key && item.id == id) > 0)
        {
            Changed?.Invoke();
        }
    }

    public void Clear()
    {
        Items.Clear();
        Changed?.Invoke();
    }
}
