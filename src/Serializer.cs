/*
 * Data shapes for a paged list of currency transactions, with each field named to match the
 * snake_case key it is filled from. TransactionDataContentItems pairs the page metadata with the
 * rows. Each row derives its localized label and its status flags from the raw status string.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
#region UItems

[Serializable]
public class TransactionDataContentMeta
{
    public int total;
    public int per_page;
    public int current_page;
    public int last_page;
    public int first_page;
    public string first_page_url;
    public string last_page_url;
    public string next_page_url;
    public string previous_page_url;
}

[Serializable]
public class TransactionDataContentItems
{
    public TransactionDataContentMeta meta;

    public List<TransactionDataContent> data;
}

[Serializable]
public class TransactionDataContent
{
    public int amount;
    public string wallet;
    public string status;
    public string unlocks_at;
    public string id;
    public string created_at;

    public string State => GameManager.Localization.GetLocalizedValue(status);
    /// <summary>
    /// A status other than pending, completed or declined leaves all three flags false.
    /// </summary>
    public bool IsPending => status == "pending";
    public bool IsCompleted => status == "completed";
    public bool IsDeclined => status == "declined";
}
#endregion
